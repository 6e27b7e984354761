/*
 * Tests the combined run of SCNMICRFunction. Parameter blocks are set first, START begins the run,
 * and the MfDone event marks its end; after that, each block's Ret and data hold that run's
 * results. Blocks stay set between runs until they are cleared, and GET calls copy values back
 * into the block passed in. A run that waits for a check ends at the base block's timeout or on
 * SCNMICRCancelFunction.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace com.mivolix.pos.driver.Tests
{
    public class RunTests
    {
        // Starts a run with the blocks set before, and waits for MfDone.
        static void Run(StatusAPI api)
        {
            // The handler is removed before the event object is disposed, so a later MfDone does
            // not reach a disposed event.
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                StatusAPI.MfDoneHandler handler = () => done.Set();
                api.MfDone += handler;
                Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(FunctionType.START));
                // START returns before the run finishes, so the test waits up to ten seconds for
                // MfDone.
                Assert.True(done.WaitOne(10000));
                api.MfDone -= handler;
            }
        }

        [Fact]
        public void ARunReadsScansAndPrintsTheCheck()
        {
            // The same image file supplies the check's scan and the bytes the scan data must
            // equal.
            byte[] png = Printers.Image("run.png", 48, 24);
            StatusAPI api = Printers.Open("run", "check.micr=T1T", "check.image=run.png", "port=COM9");
            MFBase mfBase = new MFBase();
            MFMicr micr = new MFMicr();
            MFScan front = new MFScan();
            MFPrint print = new MFPrint();
            // ImageID 9 is the id the scanned image is listed under in SCNGetImageList after the
            // run.
            front.ImageID = 9;
            front.Resolution = MfScanDpi.MF_SCAN_DPI_200;
            front.AddInfoData = new byte[] { 1, 2, 3 };
            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(mfBase, FunctionType.SET_BASE_PARAM));
            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(micr, FunctionType.SET_MICR_PARAM));
            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(front, FunctionType.SET_FRONT_PARAM));
            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(print, FunctionType.SET_PRINT_PARAM));

            Run(api);
            Assert.Equal(ErrorCode.SUCCESS, mfBase.Ret);
            Assert.Equal(ErrorCode.SUCCESS, front.Ret);
            // Data holds the raw PNG bytes, and Image holds the decoded picture, 48 pixels wide.
            Assert.Equal(png, ((MemoryStream)front.Data).ToArray());
            Assert.Equal(48, front.Image.Width);
            int[] ids;
            api.SCNGetImageList(out ids);
            Assert.Equal(new[] { 9 }, ids);
            string line;
            MICRStatus status;
            MICRDetail detail;
            api.MICRRetransmissionCheckData(out line, out status, out detail, 100);
            Assert.Equal("T1T", line);

            MFBase copy = new MFBase();
            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(copy, FunctionType.GET_BASE_PARAM));
            // GET_BASE_PARAM fills a new block, with PortName taken from the port setting.
            Assert.Equal("COM9", copy.PortName);
            MFScan again = new MFScan();
            // DATA_RETRANS returns the last run's scan data again.
            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(again, FunctionType.DATA_RETRANS));
            Assert.Equal(png, ((MemoryStream)again.Data).ToArray());
            // A GET gives the block its own copy of the add-info: each block frees only its own.
            Func<byte[]> get = () =>
            {
                MFScan got = new MFScan();
                Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(got, FunctionType.GET_FRONT_STATUS));
                return got.AddInfoData;
            };
            Assert.Equal(new byte[] { 1, 2, 3 }, get());
            // Forcing a collection lets the temporary block from get be finalized before front's
            // add-info is read again.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(new byte[] { 1, 2, 3 }, front.AddInfoData);

            // The run discharged the check: the next one waits for another, for the base's timeout.
            mfBase.Timeout = 100;
            // The timeout of 100 ms bounds the wait for a new check.
            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(mfBase, FunctionType.SET_BASE_PARAM));
            Run(api);
            Assert.Equal(ErrorCode.ERR_PAPERINSERT_TIMEOUT, mfBase.Ret);
            Assert.Equal(ErrorCode.ERR_PAPERINSERT_TIMEOUT, front.Ret);
            // The timed-out run leaves both blocks with ERR_PAPERINSERT_TIMEOUT and a Detail of 0
            // in the front block.
            Assert.Equal(0, front.Detail);

            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(FunctionType.CLEAR_FRONT_PARAM));
            // Once the front block is cleared, its status gives ERR_NOT_EXEC; once the base block
            // is cleared, START is refused the same way.
            Assert.Equal(ErrorCode.ERR_NOT_EXEC, api.SCNMICRFunction(again, FunctionType.GET_FRONT_STATUS));
            Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(FunctionType.CLEAR_BASE_PARAM));
            Assert.Equal(ErrorCode.ERR_NOT_EXEC, api.SCNMICRFunction(FunctionType.START));
            api.CloseMonPrinter();
        }

        [Fact]
        public void AWaitingRunEndsWhenCancelled()
        {
            StatusAPI api = Printers.Open("cancel");
            MFBase mfBase = new MFBase();
            // A timeout of -1 makes the run wait for a check with no limit, so only a cancel ends
            // it.
            mfBase.Timeout = -1;
            api.SCNMICRFunction(mfBase, FunctionType.SET_BASE_PARAM);
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                api.MfDone += () => done.Set();
                Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRFunction(FunctionType.START));
                // A second START while a run is under way is refused with ERR_ACCESS.
                Assert.Equal(ErrorCode.ERR_ACCESS, api.SCNMICRFunction(FunctionType.START));
                // closing another handle on the printer leaves this handle's run waiting
                new StatusAPI(OpenType.TYPE_PRINTER, "cancel").CloseMonPrinter();
                Assert.False(done.WaitOne(200));
                // The cancel is repeated until MfDone arrives, so it also works if it comes before
                // the run starts waiting; the run then ends with ERR_ABORT.
                while (!done.WaitOne(50)) { Assert.Equal(ErrorCode.SUCCESS, api.SCNMICRCancelFunction(MfEjectType.MF_EJECT_RELEASE)); }
            }
            Assert.Equal(ErrorCode.ERR_ABORT, mfBase.Ret);
            api.CloseMonPrinter();
        }

        [Fact]
        public void BlocksThatAreMissingOrWrongAreRefused()
        {
            Printers.Image("resolution.png", 8, 8);
            StatusAPI api = Printers.Open("resolution", "check.image=resolution.png");
            // Calls that take a block but are given none are refused, and the error also goes to
            // LastError.
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNMICRFunction(FunctionType.SET_BASE_PARAM));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNMICRFunction(FunctionType.SET_FRONT_PARAM));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNMICRFunction(FunctionType.GET_BASE_PARAM));
            Assert.Equal(ErrorCode.ERR_PARAM, api.LastError);

            MFBase mfBase = new MFBase();
            MFScan front = new MFScan();
            // 150 is not a defined MfScanDpi. The block is still accepted when set, but the run
            // reports ERR_PARAM in both blocks and keeps no image.
            front.Resolution = (MfScanDpi)150;
            api.SCNMICRFunction(mfBase, FunctionType.SET_BASE_PARAM);
            api.SCNMICRFunction(front, FunctionType.SET_FRONT_PARAM);
            Run(api);
            Assert.Equal(ErrorCode.ERR_PARAM, front.Ret);
            Assert.Equal(ErrorCode.ERR_PARAM, mfBase.Ret);
            int[] ids;
            api.SCNGetImageList(out ids);
            Assert.Empty(ids);
            api.CloseMonPrinter();
        }
    }
}
