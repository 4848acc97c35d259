using System;
using JSystem = Saxon.Ejava.lang.System;
using Xunit;

namespace Saxon.Tests
{
    public class SystemTest
    {
        [Fact]
        public void KnownPropertiesComeFromThePlatformAndOverlappingCopiesKeepTheSource()
        {
            Assert.Equal(Environment.NewLine, JSystem.getProperty("line.separator"));
            Assert.Equal(System.IO.Path.DirectorySeparatorChar.ToString(), JSystem.getProperty("file.separator"));
            Assert.Null(JSystem.getProperty("no.such.property"));
            int[] a = { 1, 2, 3, 4 };
            JSystem.arraycopy(a, 0, a, 1, 3);
            Assert.Equal(new[] { 1, 1, 2, 3 }, a);
        }
    }
}
