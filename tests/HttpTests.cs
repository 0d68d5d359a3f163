using Xunit;
using TalroHttp = TalroVel.Communication.Http;

namespace Tests
{
    /// <summary>
    /// The HTTP helpers of both namespaces.
    /// </summary>
    public class HttpTests
    {
        [Fact]
        public void MasksPasswordsAndTokensInUrls()
        {
            Assert.Equal("https://x/a?user=u&pw=******&password=******&logintoken=******&b=1",
                TalroHttp.MaskPassword("https://x/a?user=u&pw=one&password=two&logintoken=three&b=1"));
            Assert.Equal("https://x/a?user=u", TalroHttp.MaskPassword("https://x/a?user=u"));
        }
    }
}
