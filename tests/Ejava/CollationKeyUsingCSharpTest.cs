using Saxon.Ejava.text;
using Xunit;

namespace Saxon.Tests
{
    public class CollationKeyUsingCSharpTest
    {
        [Fact]
        public void KeysCompareAsTheirStringsAndSerializeAsUtf16LittleEndian()
        {
            CollationKey ab = new CollationKeyUsingCSharp("ab"), ac = new CollationKeyUsingCSharp("ac");
            Assert.True(ab.compareTo(ac) < 0);
            Assert.Equal(0, ab.compareTo(new CollationKeyUsingCSharp("ab")));
            // The bytes are the UTF-16 little-endian code units: 'a' is 0x61 followed by 0, then
            // 'b' likewise.
            Assert.Equal(new byte[] { 0x61, 0, 0x62, 0 }, ab.toByteArray());
        }
    }
}
