using System.Numerics;
using Saxon.Ejava.lang;
using Saxon.Impl.Helpers;
using Xunit;

namespace Saxon.Tests
{
    public class BigIntegerUtilsTest
    {
        [Fact]
        public void ParsesSignedDigitsInAnyRadix()
        {
            // Either sign is accepted: "-ff" in radix 16 is -255, "+101" in radix 2 is 5.
            Assert.Equal(new BigInteger(-255), BigIntegerUtils.ValueOf("-ff", 16));
            Assert.Equal(new BigInteger(5), BigIntegerUtils.ValueOf("+101", 2));
        }

        [Fact]
        public void RejectsDigitsOutsideTheRadixAndEmptyText()
        {
            // '2' is no binary digit, a lone sign has no digits, 'x' is no decimal digit.
            Assert.Throws<NumberFormatException>(() => BigIntegerUtils.ValueOf("12", 2));
            Assert.Throws<NumberFormatException>(() => BigIntegerUtils.ValueOf("-", 16));
            Assert.Throws<NumberFormatException>(() => BigIntegerUtils.ValueOf("1x", 10));
        }
    }
}
