using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.@event;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Functions.FnCalls;

namespace Saxon.Tests.Functions
{
    public class QNameUriBooleanFunctionsTest
    {
        private static NodeInfo ElementB()
        {
            TinyBuilder builder = new TinyBuilder(Config.makePipelineConfiguration());
            Sender.send(new StreamSource(new StringReader("<a xmlns:p='urn:p' xmlns='urn:d'><b/></a>"), "file:///q.xml"), builder, null);
            NodeInfo a = (NodeInfo)builder.getCurrentRoot().iterateChildAxis(null).next();
            return (NodeInfo)a.iterateChildAxis(null).next();
        }

        [Fact]
        public void QNamesAreBuiltResolvedAndTakenApart()
        {
            Sequence q = Call("QName", "http://www.example.com/example", "ht:person");
            Assert.Equal("ht|person|http://www.example.com/example", Fn("prefix-from-QName", q) + "|" + Fn("local-name-from-QName", q) + "|" + Fn("namespace-uri-from-QName", q));
            Sequence unprefixed = Call("QName", null, "person");
            Assert.Equal("()|", Fn("prefix-from-QName", unprefixed) + "|" + Fn("namespace-uri-from-QName", unprefixed));
            Assert.Equal("FOCA0002", Error("QName", "", "a:b"));
            Assert.Equal("FOCA0002", Error("QName", "urn:x", "1a"));

            NodeInfo b = ElementB();
            Assert.Equal("urn:p", Fn("namespace-uri-from-QName", Call("resolve-QName", "p:x", b)));
            Assert.Equal("urn:d", Fn("namespace-uri-from-QName", Call("resolve-QName", "y", b)));
            Assert.Equal("()", Fn("resolve-QName", null, b));
            Assert.Equal("FONS0004", Error("resolve-QName", "q:x", b));
            Assert.Equal("FOCA0002", Error("resolve-QName", "1x", b));
            Assert.Equal("urn:p|urn:d|urn:d|()", Fn("namespace-uri-for-prefix", "p", b) + "|" + Fn("namespace-uri-for-prefix", "", b) + "|" + Fn("namespace-uri-for-prefix", null, b) + "|" + Fn("namespace-uri-for-prefix", "z", b));
            string[] prefixes = Fn("in-scope-prefixes", b).Split('|');
            System.Array.Sort(prefixes);
            Assert.Equal(new[] { "", "p", "xml" }, prefixes);
        }

        [Fact]
        public void ResolveUriFollowsRfc3986()
        {
            const string Base = "http://a/b/c/d;p?q";
            string[][] cases =
            {
                new[] { "g", "http://a/b/c/g" }, new[] { "../g", "http://a/b/g" }, new[] { "../../../g", "http://a/g" },
                new[] { "//g", "http://g" }, new[] { "?y", "http://a/b/c/d;p?y" }, new[] { "#s", "http://a/b/c/d;p?q#s" },
                new[] { "", "http://a/b/c/d;p?q" }, new[] { "./g/.", "http://a/b/c/g/" }, new[] { "g;x=1/../y", "http://a/b/c/y" },
                new[] { "urn:x:y", "urn:x:y" }, new[] { "/./g", "http://a/g" },
            };
            foreach (string[] c in cases)
            {
                Assert.Equal(c[1], Fn("resolve-uri", c[0], Base));
            }
            Assert.Equal("http://example.com/dir/sub/x.xml", Fn("resolve-uri", "sub/x.xml"));
            Assert.Equal("()", Fn("resolve-uri", null));
            Assert.Equal("FORG0009", Error("resolve-uri", "a", "rel/base"));
            Assert.Equal("FORG0002", Error("resolve-uri", "%zz", "http://a/"));
            Assert.Equal("http://a/x", ResolveURI.makeAbsolute("x", "http://a/b").ToString());
            Assert.Throws<System.UriFormatException>(() => ResolveURI.makeAbsolute("x", null));
            Assert.Equal("http://example.com/dir/doc.xml", Fn("static-base-uri"));
            Assert.NotEqual("", Fn("default-language"));
        }

        [Fact]
        public void BooleanFunctionsUseEffectiveBooleanValue()
        {
            Assert.Equal("true|false", Fn("true") + "|" + Fn("false"));
            Assert.Equal("false|false|true|true", string.Join("|", Fn("boolean", null), Fn("boolean", ""), Fn("boolean", "a"), Fn("boolean", ElementB())));
            Assert.Equal("true|false", Fn("not", 0L) + "|" + Fn("not", "x"));
            Assert.Equal("FORG0006", Error("boolean", SequenceExtent.makeSequenceExtent(new Item[] { Int64Value.makeIntegerValue(1), Int64Value.makeIntegerValue(2) })));
            Assert.Equal("FORG0006", Error("not", Call("QName", null, "a")));
        }
    }
}
