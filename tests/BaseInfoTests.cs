using System;
using LicenseManagerForRvt.Helpers;
using Xunit;

namespace LicenseManagerForRvt.Tests
{
    public class BaseInfoTests
    {
        [Fact]
        public void FormatJsonIndentsJsonAndPassesOtherTextThrough()
        {
            string nl = Environment.NewLine;
            Assert.Equal($"{{{nl}  \"a\": 1{nl}}}", BaseInfo.FormatJson("{\"a\":1}"));
            Assert.Equal(string.Empty, BaseInfo.FormatJson("  "));
            Assert.Equal("HTTP 403 Forbidden", BaseInfo.FormatJson("HTTP 403 Forbidden"));
        }
    }
}
