/*
 * Tests raw command passing, printer control, counters and capability queries. OpenWithOutput
 * gives every printer an output file that collects printed bytes and a fixed answer to
 * ModelRequest, so a test can check both what was printed and what was answered. Sent bytes that
 * match the answer key come back as the response and never reach the output. Other bytes land in
 * the output in call order, and the feed-line counter follows the newlines printed.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace com.mivolix.pos.driver.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// These three bytes are the key of the answer.1D4943 setting written by OpenWithOutput,
        /// which is their hex form.
        /// </summary>
        static readonly byte[] ModelRequest = { 0x1D, 0x49, 0x43 };

        /// <summary>
        /// The output and answer settings come first and the caller's settings follow them; output
        /// receives the full path of the file that printed bytes go to.
        /// </summary>
        static StatusAPI OpenWithOutput(string name, out string output, params string[] settings)
        {
            output = Path.Combine(Printers.Folder, name + ".out");
            string[] all = new string[settings.Length + 2];
            all[0] = "output=" + name + ".out";
            all[1] = "answer.1D4943=SIM-MODEL";
            settings.CopyTo(all, 2);
            return Printers.Open(name, all);
        }

        [Fact]
        public void RawCommandsArePrintedOrAnswered()
        {
            string output;
            StatusAPI api = OpenWithOutput("raw", out output);
            Assert.Equal(ErrorCode.SUCCESS, api.DirectIOEx(Encoding.ASCII.GetBytes("line 1\n"), 100));
            byte[] read = new byte[4];
            Assert.Equal(ErrorCode.SUCCESS, api.DirectIOEx(Encoding.ASCII.GetBytes("line 2\n"), ref read, 100, false, 0));
            // Printed data has no answer, so the ref buffer comes back empty instead of keeping
            // its four bytes.
            Assert.Empty(read);

            string response;
            Assert.Equal(ErrorCode.SUCCESS, api.DirectIOEx(ModelRequest, out response, 100, 0));
            Assert.Equal("SIM-MODEL", response);
            read = new byte[3];
            // A three-byte buffer receives only the first three bytes of the answer.
            Assert.Equal(ErrorCode.SUCCESS, api.DirectIOEx(ModelRequest, ref read, 100, false, 0));
            Assert.Equal("SIM", Encoding.ASCII.GetString(read));

            string data = Path.Combine(Printers.Folder, "raw.data");
            File.WriteAllText(data, "line 3\n");
            Assert.Equal(ErrorCode.SUCCESS, api.SendDataFile(data));
            // A file that does not exist gives ERR_NOT_FOUND.
            Assert.Equal(ErrorCode.ERR_NOT_FOUND, api.SendDataFile(data + ".missing"));

            string cmd = Path.Combine(Printers.Folder, "raw.cmd"), answer = Path.Combine(Printers.Folder, "raw.answer");
            File.WriteAllBytes(cmd, ModelRequest);
            // DirectSendRead sends the bytes of the cmd file; the answer is both returned and
            // written to the answer file.
            Assert.Equal(ErrorCode.SUCCESS, api.DirectSendRead(cmd, answer, out response, 100));
            Assert.Equal("SIM-MODEL", response);
            Assert.Equal("SIM-MODEL", File.ReadAllText(answer));
            read = new byte[16];
            // The 16-byte buffer comes back holding just the nine answer bytes, so it decodes to
            // exactly SIM-MODEL.
            Assert.Equal(ErrorCode.SUCCESS, api.DirectSendRead(cmd, answer, ref read, 100, true));
            Assert.Equal("SIM-MODEL", Encoding.ASCII.GetString(read));
            File.WriteAllText(cmd, "line 4\n");
            Assert.Equal(ErrorCode.SUCCESS, api.DirectSendRead(cmd, answer, 100));

            // Only the sends without an answer reached the output, in call order; the model
            // requests added nothing to it.
            Assert.Equal("line 1\nline 2\nline 3\nline 4\n", File.ReadAllText(output));
            int lines;
            api.GetCounter(CounterIndex.ROLL_FEED_LINES, false, out lines);
            // Passing false reads the resettable value, and four newline-ended lines have been
            // printed since the printer was opened.
            Assert.Equal(4, lines);
            api.CloseMonPrinter();
        }

        [Fact]
        public void ControlClearsErrorsKicksTheDrawerAndCounts()
        {
            // Each clearing call gets a fresh handle on a printer with the same status setting,
            // and each must leave exactly ASB_RECEIPT_NEAR_END.
            foreach (Func<StatusAPI, ErrorCode> clear in new Func<StatusAPI, ErrorCode>[] { a => a.ResetPrinter(), a => a.ForceResetPrinter(), a => a.CancelError() })
            {
                StatusAPI api = Printers.Open("control", "status=0x00026C00");
                Assert.Equal(ErrorCode.SUCCESS, clear(api));
                Assert.Equal(ASB.ASB_RECEIPT_NEAR_END, api.Status);
                api.CloseMonPrinter();
            }

            StatusAPI printer = Printers.Open("control", "status=0");
            // An undefined Pulse is refused before any kick, so Status stays 0; a valid kick then
            // sets ASB_DRAWER_KICK.
            Assert.Equal(ErrorCode.ERR_PARAM, printer.OpenDrawer(Drawer.EPS_BI_DRAWER_1, (Pulse)9));
            Assert.Equal((ASB)0, printer.Status);
            Assert.Equal(ErrorCode.SUCCESS, printer.OpenDrawer(Drawer.EPS_BI_DRAWER_1, Pulse.EPS_BI_PULSE_200));
            Assert.Equal(ASB.ASB_DRAWER_KICK, printer.Status);

            Assert.Equal(ErrorCode.SUCCESS, printer.StampImprint());
            Assert.Equal(ErrorCode.SUCCESS, printer.PreparePaperChange());
            int released;
            printer.GetCounter(CounterIndex.PAPER_RELEASE, true, out released);
            // After the stamp and the paper change, the paper-release total reads 1.
            Assert.Equal(1, released);
            printer.CloseMonPrinter();
        }

        [Fact]
        public void CountersKeepTheTotalWhenReset()
        {
            string output;
            StatusAPI api = OpenWithOutput("counters", out output);
            // Two lines and a cut sequence are sent, then the line counter is reset; then one more
            // line and cut are sent, and the cut counter is reset.
            api.DirectIOEx(Encoding.ASCII.GetBytes("a\nb\n\x1dV\x00"), 100);
            Assert.Equal(ErrorCode.SUCCESS, api.ResetCounter(CounterIndex.ROLL_FEED_LINES));
            api.DirectIOEx(Encoding.ASCII.GetBytes("c\n\x1dV\x00"), 100);
            Assert.Equal(ErrorCode.SUCCESS, api.ResetCounter((byte)CounterIndex.PAPER_CUT));

            int value;
            Assert.Equal(ErrorCode.SUCCESS, api.GetCounter(CounterIndex.ROLL_FEED_LINES, false, out value));
            // Worked numbers: two lines, a reset, then one more line gives a resettable value of 1
            // and a total of 3. The cut counter was reset after two cuts, so it reads 0, and its
            // index plus 128 reads the total, 2.
            Assert.Equal(1, value);
            Assert.Equal(ErrorCode.SUCCESS, api.GetCounter(CounterIndex.ROLL_FEED_LINES, true, out value));
            Assert.Equal(3, value);
            Assert.Equal(ErrorCode.SUCCESS, api.GetCounter((byte)CounterIndex.PAPER_CUT, out value));
            Assert.Equal(0, value);
            Assert.Equal(ErrorCode.SUCCESS, api.GetCounter((byte)(CounterIndex.PAPER_CUT + 128), out value));
            Assert.Equal(2, value);

            // Index 99 names no counter, for both reading and resetting.
            Assert.Equal(ErrorCode.ERR_PARAM, api.GetCounter((byte)99, out value));
            Assert.Equal(ErrorCode.ERR_PARAM, api.ResetCounter((byte)99));
            api.CloseMonPrinter();
        }

        [Fact]
        public void CapabilityIsTheOneOfThePrinterIdAsked()
        {
            StatusAPI api = Printers.Open("capability", "capability.0=RECEIPT;MICR;SCAN", "capability.1=SLIP");
            byte[] bytes;
            // Capabilities are keyed by the printer id taken from the capability.N settings. The
            // byte overload returns the ASCII bytes and the string overload returns the text.
            Assert.Equal(ErrorCode.SUCCESS, api.GetPrnCapability(1, out bytes));
            Assert.Equal(Encoding.ASCII.GetBytes("SLIP"), bytes);
            string text;
            Assert.Equal(ErrorCode.SUCCESS, api.GetPrnCapability(0, out text));
            Assert.Equal("RECEIPT;MICR;SCAN", text);

            // An id with no entry gives ERR_PARAM and an empty array, not null.
            Assert.Equal(ErrorCode.ERR_PARAM, api.GetPrnCapability(2, out bytes));
            Assert.Empty(bytes);
            api.CloseMonPrinter();
        }
    }
}
