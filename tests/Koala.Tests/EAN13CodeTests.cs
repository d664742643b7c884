using System.Linq;
using Xunit;

// The stand-in camera is set through a process-wide environment variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelteLor.Applications.Koala.Tests
{
    public class EAN13CodeTests
    {
        // Module widths of the bars and spaces of 4006381333931, guards included.
        private const string Widths = "11132111123111414113121122211111141114111411311214112221111";

        private static int[] Parse(string widths)
        {
            return widths.Select(c => c - '0').ToArray();
        }

        [Fact]
        public void TryParseDecodesTheDigitsAndRejectsBrokenCodes()
        {
            EAN13Code code;
            Assert.True(EAN13Code.TryParse(Parse(Widths), out code));
            Assert.Equal("4006381333931", code.Digits);

            // 4006381333932: only the check digit differs.
            Assert.False(EAN13Code.TryParse(Parse("11132111123111414113121122211111141114111411311214112122111"), out code));
            Assert.Null(code);
            // The start guard is not all 1s.
            Assert.False(EAN13Code.TryParse(Parse("2" + Widths.Substring(1)), out code));
            Assert.Null(code);
            // Widths outside 1 to 4.
            Assert.False(EAN13Code.TryParse(Parse(Widths.Substring(0, 10) + "5" + Widths.Substring(11)), out code));
            Assert.Null(code);
            Assert.False(EAN13Code.TryParse(Parse(Widths.Substring(0, 10) + "0" + Widths.Substring(11)), out code));
            Assert.Null(code);
            // 58 widths.
            Assert.False(EAN13Code.TryParse(Parse(Widths.Substring(1)), out code));
            Assert.Null(code);
        }
    }
}
