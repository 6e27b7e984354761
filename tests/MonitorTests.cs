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

            Assert.Equal(ErrorCode.ERR_OPENED, api.OpenMonPrinter(OpenType.TYPE_PRINTER, "open"));
            Assert.True(api.IsValid);

            Assert.Equal(ErrorCode.SUCCESS, api.CloseMonPrinter());
            Assert.False(api.IsValid);
            Assert.Equal(ErrorCode.SUCCESS, api.OpenMonPrinter(OpenType.TYPE_PORT, "open"));
            api.CloseMonPrinter();
        }

        [Fact]
        public void AnUnknownNameOrTypeLeavesItClosed()
        {
            StatusAPI api = new StatusAPI(OpenType.TYPE_PRINTER, "no-such-printer");
            Assert.False(api.IsValid);
            Assert.Equal(ErrorCode.ERR_NO_PRINTER, api.LastError);

            Printers.Open("type").CloseMonPrinter();
            Assert.Equal(ErrorCode.ERR_TYPE, api.OpenMonPrinter((OpenType)3, "type"));
            Assert.False(api.IsValid);
        }
    }
}
