/*
 * Opens printers from key=value settings through Printers.Open and checks that the status word,
 * extended status, offline code and type bytes read back as those settings give them. It also
 * checks that the plain and port-carrying status callbacks see each change only between
 * SetStatusBack and CancelStatusBack.
 */
using System.Collections.Generic;
using Xunit;

namespace com.mivolix.pos.driver.Tests
{
    public class StatusTests
    {
        [Fact]
        public void StatusIsWhatThePrintersFileSays()
        {
            // 0x80000000 lies outside the bits that ASB keeps.
            StatusAPI api = Printers.Open("status", "status=0x80020008", "extstatus=0x0010",
                                          "offline=1 2 3 4 5", "type=0x20 1 2 3");
            // The other bits of the status setting are expected to read back as just these two
            // flags.
            ASB expected = ASB.ASB_RECEIPT_NEAR_END | ASB.ASB_OFF_LINE;
            Assert.Equal(expected, api.Status);

            ASB asb;
            // GetRealStatus must agree with the Status property read just above.
            Assert.Equal(ErrorCode.SUCCESS, api.GetRealStatus(out asb));
            Assert.Equal(expected, asb);

            short extended;
            Assert.Equal(ErrorCode.SUCCESS, api.GetExtendStatus(out extended));
            Assert.Equal(0x10, extended);

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, api.OfflineCode);

            byte typeid, font, exrom, euspecial;
            Assert.Equal(ErrorCode.SUCCESS, api.GetType(out typeid, out font, out exrom, out euspecial));
            Assert.Equal(new byte[] { 0x20, 1, 2, 3 }, new[] { typeid, font, exrom, euspecial });
            api.CloseMonPrinter();
        }

        [Fact]
        public void NotificationsCarryEachChangeUntilCancelled()
        {
            StatusAPI api = Printers.Open("notify", "port=COM7", "status=0x00000400");
            List<uint> plain = new List<uint>();
            List<string> ex = new List<string>();
            api.StatusCallback += asb => plain.Add((uint)asb);
            // The extended callback also gets the port name taken from the port=COM7 setting.
            api.StatusCallbackEx += (asb, port) => ex.Add(port + ":" + (uint)asb);

            Assert.Equal(ErrorCode.SUCCESS, api.SetStatusBack());
            api.CancelError();
            api.OpenDrawer(Drawer.EPS_BI_DRAWER_2, Pulse.EPS_BI_PULSE_800);
            // Registering reports the current status 0x400 (1024) at once. CancelError then clears
            // it to 0, and opening the drawer raises the drawer-kick flag (4), giving three calls
            // in that order.
            Assert.Equal(new[] { (uint)ASB.ASB_MECHANICAL_ERR, 0u, (uint)ASB.ASB_DRAWER_KICK }, plain);
            Assert.Equal(new[] { "COM7:1024", "COM7:0", "COM7:4" }, ex);

            Assert.Equal(ErrorCode.SUCCESS, api.CancelStatusBack());
            // PowerOff changes the status after cancelling, yet no fourth callback may arrive.
            api.PowerOff();
            Assert.Equal(3, plain.Count);
            api.CloseMonPrinter();
        }
    }
}
