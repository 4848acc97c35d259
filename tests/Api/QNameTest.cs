using Saxon.Api;
using Saxon.Hej.om;
using Xunit;

namespace Saxon.Tests.Api
{
    public class QNameTest
    {
        [Fact]
        public void ClarkAndEQNameRoundTripAndEqualityIgnoresPrefix()
        {
            QName q = new QName("urn:x", "p:local");
            Assert.Equal("p", q.Prefix);
            Assert.Equal("local", q.LocalName);
            Assert.Equal("p:local", q.ToString());
            Assert.Equal("{urn:x}local", q.ClarkName);
            Assert.Equal("Q{urn:x}local", q.EQName);
            Assert.Equal(q, QName.FromClarkName(q.ClarkName));
            Assert.Equal(q, QName.FromEQName(q.EQName));
            Assert.Equal(q.GetHashCode(), QName.FromClarkName(q.ClarkName).GetHashCode());
            Assert.NotEqual(q, new QName("p", "urn:y", "local"));

            QName plain = QName.FromClarkName("id");
            Assert.Equal(new QName("", "id"), plain);
            Assert.Equal("id", plain.ClarkName);
            Assert.Equal("Q{}id", plain.EQName);
            Assert.True(plain.NamespaceUri.isEmpty());
            Assert.Equal(new StructuredQName("", "", "id"), plain.GetStructuredQName());
        }
    }
}
