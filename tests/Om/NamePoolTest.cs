using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Xunit;

namespace Saxon.Tests.Om
{
    public class NamePoolTest
    {
        [Fact]
        public void FingerprintsAreStableDistinctAndResolveBack()
        {
            NamePool pool = new NamePool();
            NamespaceUri u = NamespaceUri.of("http://example.com/u");
            int a = pool.allocateFingerprint(u, "a");
            int noNsA = pool.allocateFingerprint(NamespaceUri.NULL, "a");
            Assert.NotEqual(a, noNsA);
            // Allocating with an equal URI and local name returns the existing fingerprint.
            Assert.Equal(a, pool.allocateFingerprint(NamespaceUri.of("http://example.com/u"), "a"));
            Assert.Equal(a, pool.allocateClarkName("{http://example.com/u}a"));
            Assert.Equal(a, pool.getFingerprint(u, "a"));
            // Looking up a name that was never allocated gives -1 and allocates nothing.
            Assert.Equal(-1, pool.getFingerprint(u, "b"));
            // A fingerprint has no bits outside FP_MASK.
            Assert.Equal(a, a & NamePool.FP_MASK);

            Assert.Equal("{http://example.com/u}a", pool.getClarkName(a));
            Assert.Equal("Q{http://example.com/u}a", pool.getEQName(a));
            Assert.Equal("a", pool.getClarkName(noNsA));
            // No prefix is known for u until a name with prefix p is registered below; the display
            // name then changes from Q{} form to p:a.
            Assert.Null(pool.suggestPrefixForURI(u));
            Assert.Equal("Q{http://example.com/u}a", pool.getDisplayName(a));

            Assert.Equal(a, new FingerprintedQName(new StructuredQName("p", u, "a"), pool).getFingerprint());
            Assert.Equal("p", pool.suggestPrefixForURI(u));
            Assert.Equal("p:a", pool.getDisplayName(a));
            // The schema namespace gets the xs prefix without it being registered here.
            Assert.Equal("xs", pool.getStructuredQName(pool.allocateFingerprint(NamespaceUri.SCHEMA, "string")).getPrefix());
            // A fingerprint that was never allocated throws.
            Assert.Throws<IllegalArgumentException>(() => pool.getURI(a + 100));
        }
    }
}
