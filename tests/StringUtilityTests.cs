using Moonlit.Utility;
using Xunit;

namespace Moonlit.Sqb.Tests
{
    /// <summary>
    /// Pins lowercase hex MD5 of a non-ASCII string, so UTF-8 encoding is checked.
    /// </summary>
    public class StringUtilityTests
    {
        [Fact]
        public void Md5HexOfUtf8Bytes()
        {
            Assert.Equal("d285bc1459012acabd7dcb56addd5b0e", StringUtility.Md5("收钱吧支付").ToHexString());
        }
    }
}
