/*
 * Checks that byte counts become readable text in the largest unit, which stops at GB.
 */
using System.Globalization;
using System.Threading;
using DupeAway.Common;
using Xunit;

namespace DupeAway.Tests
{
    public class DAUtilitiesTests
    {
        [Fact]
        public void ByteSizesReadInTheLargestUnitUpToGB()
        {
            // The invariant culture makes 1536 bytes print as 1.5 rather than 1,5, so the second
            // assertion holds on any machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("500 B", DAUtilities.ConvertByteSizeToReadableString(500));
            Assert.Equal("1.5 KB", DAUtilities.ConvertByteSizeToReadableString(1536));
            // 1 << 42 bytes is 4096 GB, so sizes past a terabyte still read in GB.
            Assert.Equal("4096 GB", DAUtilities.ConvertByteSizeToReadableString(1UL << 42));
        }
    }
}
