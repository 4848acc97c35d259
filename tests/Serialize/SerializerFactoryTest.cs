using Saxon.Hej;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Serialize
{
    public class SerializerFactoryTest
    {
        [Fact]
        public void ChecksAndNormalizesOutputProperties()
        {
            SerializerFactory sf = new SerializerFactory(new Configuration());
            Assert.Equal("yes", sf.checkOutputProperty("indent", " true "));
            Assert.Equal("no", sf.checkOutputProperty("omit-xml-declaration", "0"));
            Assert.Equal("omit", sf.checkOutputProperty("standalone", "omit"));
            Assert.Equal("Q{http://x}m", sf.checkOutputProperty("method", "{http://x}m"));
            Assert.Equal("{http://a}b c", sf.checkOutputProperty("cdata-section-elements", " Q{http://a}b\n c "));
            Assert.Equal("v", sf.checkOutputProperty("{http://other}p", "v"));
            Assert.Equal("SEPM0016", Assert.Throws<XPathException>(() => sf.checkOutputProperty("indent", "maybe")).getErrorCodeQName().getLocalPart());
            Assert.Equal("SEPM0016", Assert.Throws<XPathException>(() => sf.checkOutputProperty("suppress-indentation", "p:q")).getErrorCodeQName().getLocalPart());
            Assert.Equal("SEPM0016", Assert.Throws<XPathException>(() => sf.checkOutputProperty("method", "pdf")).getErrorCodeQName().getLocalPart());
            Assert.Equal("XQST0109", Assert.Throws<XPathException>(() => sf.checkOutputProperty("colour", "red")).getErrorCodeQName().getLocalPart());
            Assert.Throws<XPathException>(() => sf.checkOutputProperty("{http://saxon.sf.net/}indent-spaces", "2"));
        }
    }
}
