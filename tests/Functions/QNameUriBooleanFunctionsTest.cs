using Saxon.Hej.functions;
using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Functions
{
    public class QNameUriBooleanFunctionsTest
    {
        [Fact]
        public void QNamesAreBuiltResolvedAndTakenApart()
        {
            // The lexical QName supplies the prefix, and the URI argument supplies the namespace.
            Assert.Equal("ht|person|http://www.example.com/example", X("QName('http://www.example.com/example', 'ht:person')!(prefix-from-QName(.), local-name-from-QName(.), namespace-uri-from-QName(.))"));
            Assert.Equal("true|", X("QName((), 'person')!(prefix-from-QName(.) instance of empty-sequence(), namespace-uri-from-QName(.))"));
            // A prefixed name with an empty namespace URI is rejected with FOCA0002, and so is a
            // local part starting with a digit.
            Assert.Equal("FOCA0002", Err("QName('', 'a:b')"));
            Assert.Equal("FOCA0002", Err("QName('urn:x', '1a')"));
            // Unprefixed names take the element's default namespace (urn:d). An empty lexical
            // QName gives the empty sequence, not an error.
            Assert.Equal("urn:p|urn:d|true", X("/*/*!(namespace-uri-from-QName(resolve-QName('p:x', .)), namespace-uri-from-QName(resolve-QName('y', .)), resolve-QName((), .) instance of empty-sequence())"));
            // An undeclared prefix raises FONS0004, not FOCA0002.
            Assert.Equal("FONS0004", Err("resolve-QName('q:x', /*)"));
            Assert.Equal("FOCA0002", Err("resolve-QName('1x', /*)"));
            // Both '' and () ask for the default namespace. An unknown prefix gives the empty
            // sequence.
            Assert.Equal("urn:p|urn:d|urn:d|true", X("/*!(namespace-uri-for-prefix('p', .), namespace-uri-for-prefix('', .), namespace-uri-for-prefix((), .), namespace-uri-for-prefix('z', .) instance of empty-sequence())"));
            // Length 4 is "p" + "xml" + "", so the only prefixes are '', 'p' and 'xml'.
            Assert.Equal("true|4", X("(every $p in ('', 'p', 'xml') satisfies $p = in-scope-prefixes(/*)), string-length(string-join(in-scope-prefixes(/*)))"));
        }

        [Fact]
        public void ResolveUriFollowsRfc3986()
        {
            string[][] cases =
            {
                new[] { "g", "http://a/b/c/g" }, new[] { "../g", "http://a/b/g" }, new[] { "../../../g", "http://a/g" },
                new[] { "//g", "http://g" }, new[] { "?y", "http://a/b/c/d;p?y" }, new[] { "#s", "http://a/b/c/d;p?q#s" },
                new[] { "", "http://a/b/c/d;p?q" }, new[] { "./g/.", "http://a/b/c/g/" }, new[] { "g;x=1/../y", "http://a/b/c/y" },
                new[] { "urn:x:y", "urn:x:y" }, new[] { "http://x/a/../b", "http://x/a/../b" }, new[] { "/./g", "http://a/g" },
            };
            foreach (string[] c in cases)
            {
                // Every case resolves against the RFC 3986 example base, with its ;p parameter and
                // ?q query.
                Assert.Equal(c[1], X("resolve-uri('" + c[0] + "', 'http://a/b/c/d;p?q')"));
            }
            Assert.Equal("http://example.com/dir/sub/x.xml|true|http://example.com/dir/doc.xml", X("resolve-uri('sub/x.xml'), resolve-uri(()) instance of empty-sequence(), static-base-uri()"));
            // A relative base URI is FORG0009. A malformed percent escape is FORG0002.
            Assert.Equal("FORG0009", Err("resolve-uri('a', 'rel/base')"));
            Assert.Equal("FORG0002", Err("resolve-uri('%zz', 'http://a/')"));
            Assert.Equal("http://a/x", ResolveURI.makeAbsolute("x", "http://a/b").ToString());
            // A null base is not taken as "no base": makeAbsolute throws UriFormatException.
            Assert.Throws<System.UriFormatException>(() => ResolveURI.makeAbsolute("x", null));
            Assert.Equal("true", X("default-language() instance of xs:language"));
        }

        [Fact]
        public void BooleanFunctionsUseEffectiveBooleanValue()
        {
            // For effective boolean value, () and '' are false, a node is true, and 0 is false.
            Assert.Equal("true|false|false|false|true|true|true|false", X("true(), false(), boolean(()), boolean(''), boolean('a'), boolean(/*), not(0), not('x')"));
            // A sequence of two atomic values, or a QName, has no effective boolean value, so both
            // give FORG0006.
            Assert.Equal("FORG0006", Err("boolean((1, 2))"));
            Assert.Equal("FORG0006", Err("not(xs:QName('p:a'))"));
        }

        [Fact]
        public void ConstructorFunctionsCastTheirArgument()
        {
            // xs:integer trims surrounding whitespace. xs:unsignedByte accepts the double 2.0e0.
            Assert.Equal("12|true|urn:p|2|true", X("xs:integer(' 12 '), xs:integer('12') instance of xs:integer, namespace-uri-from-QName(xs:QName('p:x')), xs:unsignedByte(2.0e0), xs:boolean#1('1')"));
            Assert.Equal("true|2020-01-02", X("xs:date(()) instance of empty-sequence(), xs:date#1('2020-01-02')"));
            Assert.Equal("FORG0001", Err("xs:date('2020-01-32')"));
            Assert.Equal("XPTY0004", Err("xs:date(true())"));
            // The abstract xs:anyAtomicType has no constructor function. Constructors exist only
            // at arity 1.
            Assert.Equal("XPST0017", Err("xs:anyAtomicType('a')"));
            Assert.Equal("XPST0017", Err("xs:string('a', 'b')"));
        }
    }
}
