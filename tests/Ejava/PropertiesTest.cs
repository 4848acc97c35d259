using Saxon.Ejava.util;
using Xunit;

namespace Saxon.Tests
{
    public class PropertiesTest
    {
        [Fact]
        public void PutAllCopiesAndOverridesWhileNameSetIsASnapshot()
        {
            var features = new Properties();
            features.setProperty("Edition", "EE");
            features.setProperty("Serial", "1");
            var copy = new Properties();
            copy.setProperty("Serial", "0");
            copy.putAll(features);
            var names = copy.stringPropertyNames();
            features.clear();
            copy.setProperty("Extra", "x");
            Assert.Equal("1", copy.getProperty("Serial"));
            Assert.Null(features.getProperty("Edition"));
            Assert.Equal(new[] { "Edition", "Serial" }, new System.Collections.Generic.SortedSet<string>(names));
        }
    }
}
