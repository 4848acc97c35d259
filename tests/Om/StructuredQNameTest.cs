using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Om
{
    public class StructuredQNameTest
    {
        private static readonly NamespaceUri U = NamespaceUri.of("http://example.com/u");
        /// <summary>
        /// p is bound to U, and the default namespace is XHTML.
        /// </summary>
        private static readonly NamespaceMap Scope = NamespaceMap.of("p", U).put("", NamespaceUri.XHTML);

        [Fact]
        public void ParsesClarkEqAndLexicalNames()
        {
            Assert.Equal("Q{http://example.com/u}a", StructuredQName.fromClarkName("{http://example.com/u}a").getEQName());
            Assert.True(StructuredQName.fromClarkName("a").hasURI(NamespaceUri.NULL));
            Assert.Equal("{http://example.com/u}b", StructuredQName.fromEQName40("Q{http://example.com/u}b").getClarkName());
            Assert.Equal("b", StructuredQName.fromEQName40("b").getClarkName());

            // Whitespace around the lexical name is trimmed.
            StructuredQName q = StructuredQName.fromLexicalQName(" p:a ", false, 0, Scope);
            Assert.Equal("p:a", q.getDisplayName());
            Assert.Same(U, q.getNamespaceUri());
            // The second argument decides whether an unprefixed name takes the default namespace
            // or no namespace.
            Assert.True(StructuredQName.fromLexicalQName("a", true, 0, Scope).hasURI(NamespaceUri.XHTML));
            Assert.True(StructuredQName.fromLexicalQName("a", false, 0, Scope).hasURI(NamespaceUri.NULL));
            // With 2 as the third argument the Q{} form is accepted; with 0 it fails with
            // FOCA0002, as below.
            Assert.True(StructuredQName.fromLexicalQName("Q{http://example.com/u}a", false, 2, Scope).hasURI(U));
            // The xml prefix resolves even though Scope does not bind it.
            Assert.Equal("xml:lang", StructuredQName.fromLexicalQName("xml:lang", false, 0, Scope).getDisplayName());
        }

        [Fact]
        public void RejectsBadLexicalNamesWithTheirErrorCodes()
        {
            Assert.Equal("FOCA0002", Code(() => StructuredQName.fromLexicalQName("1a", false, 0, Scope)));
            Assert.Equal("FOCA0002", Code(() => StructuredQName.fromLexicalQName("p:", false, 0, Scope)));
            Assert.Equal("FOCA0002", Code(() => StructuredQName.fromLexicalQName("Q{u}a", false, 0, Scope)));
            // An undeclared prefix here is FONS0004, while the parser below reports XPST0081 as a
            // static error.
            Assert.Equal("FONS0004", Code(() => StructuredQName.fromLexicalQName("q:a", false, 0, Scope)));

            QNameParser parser = new QNameParser(Scope);
            // The parser's second argument is the namespace used for an unprefixed name.
            Assert.True(parser.parse("a", NamespaceUri.FN).hasURI(NamespaceUri.FN));
            XPathException e = Assert.Throws<XPathException>(() => parser.parse("q:a", NamespaceUri.NULL));
            Assert.Equal("XPST0081", e.getErrorCodeQName().getLocalPart());
            Assert.True(e.isStaticError());
            Assert.Throws<QNameException>(() => NameChecker.getQNameParts("a:b:c"));
            // A supplementary character may start an NCName; a hyphen may follow the first
            // character but may not begin the name.
            Assert.True(NameChecker.isValidNCName("\U00010000x-1"));
            Assert.False(NameChecker.isValidNCName("-x"));
            // An Nmtoken may begin with a hyphen and contain a colon and a dot, but not a space.
            Assert.True(NameChecker.isValidNmtoken(StringView.of("-a:b.1")));
            Assert.False(NameChecker.isValidNmtoken(StringView.of("a b")));
        }

        [Fact]
        public void EqualityIgnoresPrefixAndIsSharedByNodeNames()
        {
            StructuredQName a = new StructuredQName("p", U, "a");
            StructuredQName a2 = new StructuredQName("q", "http://example.com/u", "a");
            // Equality ignores the prefix, and a URI given as a string equals the same
            // NamespaceUri.
            Assert.Equal(a, a2);
            Assert.Equal(a.GetHashCode(), a2.GetHashCode());
            Assert.NotEqual(a, new StructuredQName("p", NamespaceUri.NULL, "a"));

            NamePool pool = new NamePool();
            NodeName f = new FingerprintedQName("p", U, "a");
            // The prefix x differs from p, but the names are still equal.
            NodeName coded = new CodedName(pool.allocateFingerprint(U, "a"), "x", pool);
            Assert.Equal(f, coded);
            // Hash codes agree between StructuredQName and NodeName forms of the same name.
            Assert.Equal(a.GetHashCode(), f.GetHashCode());
            Assert.Equal(f.GetHashCode(), coded.GetHashCode());
            Assert.Equal(a, coded.getStructuredQName());
            // A no-namespace name equals a FingerprintedQName with an empty prefix and a NULL URI.
            Assert.Equal<NodeName>(new NoNamespaceName("n"), new FingerprintedQName("", NamespaceUri.NULL, "n"));
            Assert.NotEqual<NodeName>(new NoNamespaceName("a"), f);
        }

        private static string Code(System.Action action)
        {
            return Assert.Throws<XPathException>(action).getErrorCodeQName().getLocalPart();
        }
    }
}
