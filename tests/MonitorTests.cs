/*
 * Tests opening, closing, locking and configuring a StatusAPI handle, and how LastError records
 * results. A handle is valid only between a successful open and its close. A failed call leaves
 * its error in LastError until ResetLastError, even when later calls succeed.
 */
using Xunit;

namespace com.mivolix.pos.driver.Tests
{
    public class MonitorTests
    {
        [Fact]
        public void AKnownPrinterOpensOnceAndCloses()
        {
            StatusAPI api = Printers.Open("open");
            Assert.True(api.IsValid);
            Assert.Equal(ErrorCode.SUCCESS, api.LastError);

            // Opening a handle that is already open fails with ERR_OPENED and keeps the existing
            // connection valid.
            Assert.Equal(ErrorCode.ERR_OPENED, api.OpenMonPrinter(OpenType.TYPE_PRINTER, "open"));
            Assert.True(api.IsValid);

            Assert.Equal(ErrorCode.SUCCESS, api.CloseMonPrinter());
            Assert.False(api.IsValid);
            // After a close, the same handle can be opened again, here by port type.
            Assert.Equal(ErrorCode.SUCCESS, api.OpenMonPrinter(OpenType.TYPE_PORT, "open"));
            api.CloseMonPrinter();
        }

        [Fact]
        public void AnUnknownNameOrTypeLeavesItClosed()
        {
            StatusAPI api = new StatusAPI(OpenType.TYPE_PRINTER, "no-such-printer");
            Assert.False(api.IsValid);
            Assert.Equal(ErrorCode.ERR_NO_PRINTER, api.LastError);

            // The printer is opened and closed once only so that its settings file exists; the
            // name is then known, so the failure comes from OpenType 3 and not from
            // ERR_NO_PRINTER.
            Printers.Open("type").CloseMonPrinter();
            Assert.Equal(ErrorCode.ERR_TYPE, api.OpenMonPrinter((OpenType)3, "type"));
            Assert.False(api.IsValid);
        }

        [Fact]
        public void ALockKeepsOtherHandlesOutUntilUnlocked()
        {
            StatusAPI first = Printers.Open("lock");
            StatusAPI second = new StatusAPI(OpenType.TYPE_PRINTER, "lock");
            Assert.Equal(ErrorCode.SUCCESS, first.LockPrinter(100));
            // While the first handle holds the lock, the second gives up with ERR_LOCKED after its
            // 50 ms wait; after the unlock it gets the lock.
            Assert.Equal(ErrorCode.ERR_LOCKED, second.LockPrinter(50));
            Assert.Equal(ErrorCode.SUCCESS, first.UnlockPrinter());
            Assert.Equal(ErrorCode.SUCCESS, second.LockPrinter(50));
            first.CloseMonPrinter();
            second.CloseMonPrinter();
        }

        [Fact]
        public void SettingsInRangeAreTakenAndOthersRefusedBeforeThePrinter()
        {
            StatusAPI api = Printers.Open("settings");
            Assert.Equal(ErrorCode.SUCCESS, api.SetMonInterval(1000, 3000));
            Assert.Equal(ErrorCode.SUCCESS, api.SetMonEtherInterval(500));
            Assert.Equal(ErrorCode.SUCCESS, api.SetEtherEchoTime(3, 2000));
            Assert.Equal(ErrorCode.SUCCESS, api.SetReadWaitTimeOut(100));
            Assert.Equal(ErrorCode.SUCCESS, StatusAPI.SetDefaultEchoTime(3, 1000));
            api.CloseMonPrinter();

            // A closed StatusAPI would give ERR_HANDLE from the printer: these never reach it.
            Assert.Equal(ErrorCode.ERR_PARAM, api.SetMonInterval(1000, 65536));
            // The rejection is also recorded in LastError.
            Assert.Equal(ErrorCode.ERR_PARAM, api.LastError);
            // The values -1, 256, 70000 and -1 are each refused, including by the static
            // SetDefaultEchoTime, which uses no handle.
            Assert.Equal(ErrorCode.ERR_PARAM, api.SetMonEtherInterval(-1));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SetEtherEchoTime(256, 1));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SetReadWaitTimeOut(70000));
            Assert.Equal(ErrorCode.ERR_PARAM, StatusAPI.SetDefaultEchoTime(1, -1));
        }

        [Fact]
        public void ACallOnAClosedStatusAPIGivesErrHandle()
        {
            StatusAPI api = new StatusAPI();
            // A handle made with no arguments has never been opened.
            Assert.Equal(ErrorCode.ERR_HANDLE, api.ResetPrinter());
            Assert.Equal(ErrorCode.ERR_HANDLE, api.LastError);
        }

        [Fact]
        public void AFailureStaysInLastErrorUntilReset()
        {
            StatusAPI api = Printers.Open("lasterror");
            Assert.Equal(ErrorCode.ERR_PARAM, api.OpenDrawer((Drawer)3, Pulse.EPS_BI_PULSE_100));
            Assert.Equal(ErrorCode.SUCCESS, api.OpenDrawer(Drawer.EPS_BI_DRAWER_1, Pulse.EPS_BI_PULSE_100));
            // The later successful OpenDrawer does not overwrite the earlier ERR_PARAM.
            Assert.Equal(ErrorCode.ERR_PARAM, api.LastError);
            api.ResetLastError();
            Assert.Equal(ErrorCode.SUCCESS, api.LastError);
            api.CloseMonPrinter();
        }
    }
}
