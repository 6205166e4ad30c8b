using Amf2_Mediainfo.Interop;
using Xunit;

namespace Tests
{
    public class MediaInfoTests
    {
        [Fact]
        public void LoggingSummaryOfNoUriIsEmpty()
        {
            Assert.Equal(string.Empty, MediaInfoFetcher.FetchMediaInfoForLogging(null));
        }
    }
}
