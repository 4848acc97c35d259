using System;
using Saxon.Api;
using Xunit;

namespace Saxon.Tests.Api
{
    public class XdmAtomicValueTest
    {
        [Fact]
        public void EqualityIsSameKeyAcrossTypes()
        {
            // Equality goes by value, not by .NET type: equal long, double and decimal values are
            // equal and hash alike.
            XdmAtomicValue one = new XdmAtomicValue(1L);
            Assert.True(one.Equals(new XdmAtomicValue(1.0d)));
            Assert.True(one.Equals(new XdmAtomicValue(1m)));
            Assert.Equal(one.GetHashCode(), new XdmAtomicValue(1.0d).GetHashCode());
            // NaN equals NaN here, so such values can serve as keys.
            Assert.True(new XdmAtomicValue(double.NaN).Equals(new XdmAtomicValue(double.NaN)));
            // A string never equals a number or a boolean with the same text.
            Assert.False(one.Equals(new XdmAtomicValue("1")));
            Assert.False(new XdmAtomicValue(true).Equals(new XdmAtomicValue("true")));
            Assert.Equal(new XdmAtomicValue(new Uri("http://a/b")).ToString(), new XdmAtomicValue("http://a/b").ToString());
            Assert.True(new XdmAtomicValue("x").Equals(XdmAtomicValue.MakeAtomicValue("x")));
            // QNames compare by namespace and local name; the prefix is ignored.
            Assert.True(new XdmAtomicValue(new QName("p", "urn:u", "n")).Equals(new XdmAtomicValue(new QName("q", "urn:u", "n"))));
        }

        [Fact]
        public void ConstructionFixesTypeAndLexicalForm()
        {
            Assert.Equal("Q{http://www.w3.org/2001/XMLSchema}double", new XdmAtomicValue(0.5d).GetPrimitiveTypeName().EQName);
            Assert.Equal("boolean", XdmAtomicValue.MakeAtomicValue(false).GetPrimitiveTypeName().LocalName);
            Assert.Equal("anyURI", new XdmAtomicValue(new Uri("http://a/")).GetPrimitiveTypeName().LocalName);
            Assert.Equal("float", XdmAtomicValue.MakeAtomicValue(1.5f).GetPrimitiveTypeName().LocalName);
            Assert.Equal("12.5", new XdmAtomicValue(12.5m).ToString());
            Assert.Equal("false", new XdmAtomicValue(false).ToString());
            Assert.Equal("p:n", new XdmAtomicValue(new QName("p", "urn:u", "n")).ToString());
            // Types with no atomic mapping, and null, are rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => XdmAtomicValue.MakeAtomicValue(DateTime.Now));
            Assert.Throws<ArgumentException>(() => XdmAtomicValue.MakeAtomicValue(null));
        }
    }
}
