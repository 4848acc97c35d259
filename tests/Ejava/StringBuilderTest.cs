using System;
using Xunit;
using StringBuilder = Saxon.Ejava.lang.StringBuilder;

namespace Saxon.Tests
{
    public class StringBuilderTest
    {
        [Fact]
        public void AppendsInJavaFormsAndEditsInPlace()
        {
            var sb = new StringBuilder("x=");
            sb.append(true).append(',').append((object)null).append(',').append(42).append(',').append((string)null);
            Assert.Equal("x=true,null,42,null", sb.ToString());
            sb.setLength(2);
            sb.appendCodePoint(0x1F600).append("ab".ToCharArray(), 1, 1);
            Assert.Equal("x=\U0001F600b", sb.ToString());
            Assert.Equal(5, sb.length());
            sb.deleteCharAt(0);
            Assert.Equal('=', sb.charAt(0));
            Assert.Equal(3, sb.indexOf("b"));
            sb.setLength(6);
            Assert.Equal('\0', sb.charAt(5));
            Assert.Throws<IndexOutOfRangeException>(() => sb.charAt(6));
            Assert.Throws<IndexOutOfRangeException>(() => sb.deleteCharAt(-1));
        }
    }
}
