/*
 * Tests the check-reading calls of StatusAPI against printers whose settings Printers.Open writes,
 * with a separate printer name per test. Each test opens a handle, drives a sequence of MICR calls
 * and closes the handle. The order of those calls matters: loading, reading and ejecting a check
 * change the status and the data that later calls return, and retransmission returns whatever the
 * last read left, including a failed one.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace com.mivolix.pos.driver.Tests
{
    public class CheckTests
    {
        /// <summary>
        /// The MICR line each printer is set up to report; the returned data and the callback text
        /// are compared against it exactly.
        /// </summary>
        const string Line = "T123456789T 0001234567O";

        [Fact]
        public void TheInsertedChecksMicrLineIsRead()
        {
            // The check.micr setting gives this printer a check carrying Line. Status reads 1
            // before loading, 3 once MICRLoadCheck succeeds and 0 after the eject.
            StatusAPI api = Printers.Open("micr", "check.micr=" + Line);
            byte status;
            api.MICRGetStatus(out status);
            Assert.Equal(1, status);
            Assert.Equal(ErrorCode.SUCCESS, api.MICRSelectDataHandling(CharSelect.MF_INTERRUPT_ANALYSIS, DetailSelect.MF_DETAILINFO_ADDED, ErrorSelect.ES_STOP_ALL));
            Assert.Equal(ErrorCode.SUCCESS, api.MICRLoadCheck());
            Assert.Equal(ErrorCode.SUCCESS, api.MICRGetStatus(out status));
            Assert.Equal(3, status);
            // Cleaning is refused with ERR_ACCESS while a check is loaded, and accepted once the
            // check has been ejected below.
            Assert.Equal(ErrorCode.ERR_ACCESS, api.MICRCleaning());

            Assert.Equal(ErrorCode.SUCCESS, api.MICRReadCheck(MicrFont.MICR_FONT_CMC7, 0));
            string data;
            MICRStatus micrStatus;
            MICRDetail detail;
            Assert.Equal(ErrorCode.SUCCESS, api.MICRRetransmissionCheckData(out data, out micrStatus, out detail, 100));
            Assert.Equal(Line, data);
            Assert.Equal(MICRStatus.FONT_CMC7 | MICRStatus.DETAIL_AVAILIBLE, micrStatus);
            Assert.Equal(MICRDetail.COMPLETE, detail);
            int reads;
            // Passing true reads the counter's total, as CountersKeepTheTotalWhenReset shows;
            // exactly one check read has happened so far.
            api.GetCounter(CounterIndex.CHECK_READ, true, out reads);
            Assert.Equal(1, reads);

            Assert.Equal(ErrorCode.SUCCESS, api.MICREjectCheck());
            api.MICRGetStatus(out status);
            Assert.Equal(0, status);
            Assert.Equal(ErrorCode.SUCCESS, api.MICRCleaning());
            // A CharSelect value outside the defined members is rejected with ERR_PARAM.
            Assert.Equal(ErrorCode.ERR_PARAM, api.MICRSelectDataHandling((CharSelect)2, DetailSelect.MF_DETAILINFO_ADDED, ErrorSelect.ES_STOP_ALL));
            api.CloseMonPrinter();
        }

        [Fact]
        public void WithoutACheckTheReadTimesOutOrIsCancelled()
        {
            StatusAPI api = Printers.Open("nocheck");
            string data;
            MICRStatus status;
            MICRDetail detail;
            // No read has happened yet, so retransmission has nothing to return.
            Assert.Equal(ErrorCode.ERR_NOT_FOUND, api.MICRRetransmissionCheckData(out data, out status, out detail, 100));
            Assert.Equal(ErrorCode.ERR_PAPERINSERT_TIMEOUT, api.MICRLoadCheck());

            Assert.Equal(ErrorCode.ERR_PAPERINSERT_TIMEOUT, api.MICRReadCheck(MicrFont.MICR_FONT_E13B, 0));
            // The timed-out read still leaves a record: retransmission succeeds with empty data,
            // ABNORMAL_COMPLETION as the status and INSERT_TIMEOUT as the reason.
            Assert.Equal(ErrorCode.SUCCESS, api.MICRRetransmissionCheckData(out data, out status, out detail, 100));
            Assert.Equal("", data);
            Assert.Equal(MICRStatus.ABNORMAL_COMPLETION, status);
            Assert.Equal(MICRDetail.INSERT_TIMEOUT, detail);

            ErrorCode waited = ErrorCode.SUCCESS;
            // With a timeout of 30 the read blocks while waiting for a check, so it runs on its
            // own thread. The loop cancels every 50 ms until that thread ends, so the test does
            // not depend on the cancel arriving after the wait has begun.
            Thread reader = new Thread(() => waited = api.MICRReadCheck(MicrFont.MICR_FONT_E13B, 30));
            reader.Start();
            while (!reader.Join(50)) { api.MICRCancelWaitCheckInsertion(); }
            Assert.Equal(ErrorCode.ERR_ABORT, waited);
            api.MICRRetransmissionCheckData(out data, out status, out detail, 100);
            Assert.Equal(MICRDetail.INSERT_CANCEL, detail);
            api.CloseMonPrinter();
        }

        [Fact]
        public void EachMicrReadIsNotifiedUntilCancelled()
        {
            StatusAPI api = Printers.Open("micrback", "check.micr=" + Line, "port=COM3");
            List<string> seen = new List<string>();
            // For each read, MICRReadCallback fires before MICRReadCallbackEx. The detail prints
            // as its enum name, giving entries such as Line + "/COMPLETE" followed by the port
            // from the port setting.
            api.MICRReadCallback += (data, status, detail) => seen.Add(data + "/" + detail);
            api.MICRReadCallbackEx += (data, status, detail, port) => seen.Add(port);
            Assert.Equal(ErrorCode.SUCCESS, api.MICRSetReadBack());
            api.MICRReadCheck(MicrFont.MICR_FONT_E13B, 0);
            api.MICRReadCheck(MicrFont.MICR_FONT_E13B, 0);
            Assert.Equal(new[] { Line + "/COMPLETE", "COM3", Line + "/COMPLETE", "COM3" }, seen);

            // After MICRCancelReadBack, a further read adds no entries, so seen stays at the four
            // entries from the two earlier reads.
            Assert.Equal(ErrorCode.SUCCESS, api.MICRCancelReadBack());
            api.MICRReadCheck(MicrFont.MICR_FONT_E13B, 0);
            Assert.Equal(4, seen.Count);
            api.CloseMonPrinter();
        }
    }
}
