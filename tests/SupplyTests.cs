/*
 * Opens ink, battery and presenter printers from settings and checks the values their query calls
 * read back. Each callback kind must fire on changes only between its Set and Cancel calls.
 * Printing the shared line through DirectIOEx uses up ink and battery, and a cut command puts a
 * sheet in the presenter. Each test opens its own printer and closes it at the end.
 */
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace com.mivolix.pos.driver.Tests
{
    public class SupplyTests
    {
        /// <summary>
        /// Each DirectIOEx of this payload counts as one printed line for the ink and battery
        /// levels.
        /// </summary>
        static readonly byte[] Line = Encoding.ASCII.GetBytes("line\n");

        [Fact]
        public void InkIsWhatTheSettingsSayAndPrintingUsesIt()
        {
            StatusAPI api = Printers.Open("ink", "ink.level=11", "ink.near=10", "ink.type=2",
                                          "ink.model=SJIC-SIM", "ink.maker=Mivolix");
            // A level of 11 is still above the near-end threshold of 10, so no ink flag is set.
            Assert.Equal((InkASB)0, api.InkStatus);
            InkInfo info = new InkInfo();
            Assert.Equal(ErrorCode.SUCCESS, api.GetInkInformation(ref info));
            Assert.Equal(11, info.InkLevel);
            Assert.Equal(InkType.INK_4COLOR, info.InkType);
            Assert.Equal("SJIC-SIM", info.Model);
            Assert.Equal("Mivolix", info.Maker);

            List<int> plain = new List<int>();
            List<string> ex = new List<string>();
            api.InkStatusCallback += ink => plain.Add((int)ink);
            api.InkStatusCallbackEx += (ink, port) => ex.Add(port);
            Assert.Equal(ErrorCode.SUCCESS, api.SetInkStatusBack());
            api.DirectIOEx(Line, 100);
            // Registering reports the current state 0 at once. One printed line then lowers the
            // level from 11 to the near threshold, giving near end.
            Assert.Equal(new[] { 0, (int)InkASB.INK_ASB_NEAR_END }, plain);
            // No port setting was given, so the port passed to the extended callback is the
            // printer's name, "ink".
            Assert.Equal(new[] { "ink", "ink" }, ex);

            Assert.Equal(ErrorCode.SUCCESS, api.CancelInkStatusBack());
            for (int i = 0; i < 10; i++) { api.DirectIOEx(Line, 100); }
            // Ten more lines use up the rest of the ink, and InkStatus keeps updating even though
            // the callbacks were cancelled.
            Assert.Equal(InkASB.INK_ASB_END, api.InkStatus);
            Assert.Equal(2, plain.Count);
            api.CloseMonPrinter();
        }

        [Fact]
        public void BatteryRunsDownOnBatteryPowerAndPowerOffTurnsThePrinterOff()
        {
            StatusAPI api = Printers.Open("battery", "power=1", "battery=1", "status=0");
            // These start values differ from the expected ones, so the asserts prove
            // GetBatteryStatus overwrote them.
            PowerStatus power = PowerStatus.AC_ADAPTER;
            BatteryStatus battery = BatteryStatus.NOT_INSTALLED;
            Assert.Equal(ErrorCode.SUCCESS, api.GetBatteryStatus(ref power, ref battery));
            Assert.Equal(PowerStatus.BATTERY, power);
            Assert.Equal(BatteryStatus.LEVEL_M, battery);

            List<string> seen = new List<string>();
            // The power and battery values are cast to char, so "1/1" shows character-valued
            // enums.
            api.BatteryStatusCallbackEx += (p, b, port) => seen.Add((char)p + "/" + (char)b + "@" + port);
            Assert.Equal(ErrorCode.SUCCESS, api.SetBatteryStatusBack());
            api.DirectIOEx(Line, 100);
            // Registering reports '1'/'1' at once, and one line printed on battery power moves the
            // battery to '2'.
            Assert.Equal(new[] { "1/1@battery", "1/2@battery" }, seen);
            Assert.Equal(ErrorCode.SUCCESS, api.CancelBatteryStatusBack());
            api.DirectIOEx(Line, 100);
            Assert.Equal(2, seen.Count);

            api.AutoPowerOffTime = 30;
            Assert.Equal(30, api.AutoPowerOffTime);
            // Setting AutoPowerOffTime returns nothing, so LastError is the only way to see
            // whether it worked.
            Assert.Equal(ErrorCode.SUCCESS, api.LastError);
            Assert.Equal(ErrorCode.SUCCESS, api.PowerOff());
            // After PowerOff the printer reads as off line.
            Assert.Equal(ASB.ASB_OFF_LINE, api.Status);
            api.CloseMonPrinter();
        }

        [Fact]
        public void ThePresenterEjectsAndRetractsTheSheetAndTells()
        {
            StatusAPI api = Printers.Open("presenter", "presenter=1", "port=KIOSK");
            List<byte> codes = new List<byte>();
            List<string> ports = new List<string>();
            api.PresenterCallback += code => codes.Add(code);
            api.PresenterCallbackEx += (code, port) => ports.Add(port);
            Assert.Equal(ErrorCode.SUCCESS, api.SetPresenterEvent());

            byte where;
            // The presenter starts at position 1, moves to 2 when ejected and to 0 when retracted.
            Assert.Equal(ErrorCode.SUCCESS, api.CheckPrint(out where));
            Assert.Equal(1, where);
            Assert.Equal(ErrorCode.SUCCESS, api.EjectSheet());
            api.CheckPrint(out where);
            Assert.Equal(2, where);
            Assert.Equal(ErrorCode.SUCCESS, api.RetractSheet());
            api.CheckPrint(out where);
            Assert.Equal(0, where);
            Assert.Equal(ErrorCode.SUCCESS, api.EjectSheet());
            // The three codes come in the same order as the positions CheckPrint read.
            Assert.Equal(new byte[] { 1, 2, 0 }, codes);
            Assert.Equal(new[] { "KIOSK", "KIOSK", "KIOSK" }, ports);

            // A cut sheet waits in the presenter.
            api.DirectIOEx(new byte[] { 0x1D, 0x56, 0x00 }, 100);
            // The cut brings a sheet back to position 1.
            api.CheckPrint(out where);
            Assert.Equal(1, where);
            Assert.Equal(ErrorCode.SUCCESS, api.CancelPresenterEvent());
            // Once the event is cancelled, this eject must add no fourth code.
            api.EjectSheet();
            Assert.Equal(3, codes.Count);
            api.CloseMonPrinter();
        }
    }
}
