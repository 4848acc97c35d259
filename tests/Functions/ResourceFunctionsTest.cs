using System;
using System.IO;
using System.Linq;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Functions.NodeFunctionsTest;

namespace Saxon.Tests.Functions
{
    public class ResourceFunctionsTest : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string File(string name, byte[] content)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, content);
            return new Uri(path).AbsoluteUri;
        }

        private string File(string name, string content) => File(name, System.Text.Encoding.UTF8.GetBytes(content));

        private static StringValue S(string s) => new StringValue(s);

        [Fact]
        public void DocIsStableAndFailuresAreReported()
        {
            string a = File("a.xml", "<a>1</a>"), bad = File("bad.xml", "<a>"), later = new Uri(Path.Combine(dir, "later.xml")).AbsoluteUri;
            Controller controller = new Controller(Config);
            XPathContext c = controller.newXPathContext();
            Sequence doc = Saxon.Hej.functions.registry.XPath31FunctionSet.getInstance().makeFunction("doc", 1).call(c, new Sequence[] { S(a) });
            Assert.Equal(Fn(c, "generate-id", doc), Fn(c, "generate-id", Saxon.Hej.functions.registry.XPath31FunctionSet.getInstance().makeFunction("doc", 1).call(c, new Sequence[] { S(a) })));
            Assert.Equal(a + "|1", Fn(c, "document-uri", doc) + "|" + Fn(c, "string", doc));
            Assert.Equal("true,false,false,false", Fn(c, "doc-available", S(a)) + "," + Fn(c, "doc-available", S(bad)) + "," + Fn(c, "doc-available", S(later)) + "," + Fn(c, "doc-available", S("a b:c")));
            Assert.Equal("FODC0002", ErrorCode(() => Fn(c, "doc", S(bad))));
            Assert.Equal("FODC0005", ErrorCode(() => Fn(c, "doc", S(a + "#x"))));
            Assert.Equal("FODC0002", ErrorCode(() => Fn(c, "doc", S("relative.xml"))));
            Assert.Equal("", Fn(c, "doc", EmptySequence.getInstance()));

            // A URI found unavailable stays so for the execution, even once the resource appears.
            File("later.xml", "<later/>");
            Assert.Equal("FODC0002", ErrorCode(() => Fn(c, "doc", S(later))));
            Assert.Equal("true", Fn(Focus(null), "doc-available", S(later)));

            // The execution's resource resolver is asked first.
            controller.setResourceResolver(new ResourceResolverDelegate(r => r.uri == "http://example.com/v.xml" ? new StreamSource(new StringReader("<v>virtual</v>"), r.uri) : null));
            Assert.Equal("virtual", Fn(c, "string", Saxon.Hej.functions.registry.XPath31FunctionSet.getInstance().makeFunction("doc", 1).call(c, new Sequence[] { S("http://example.com/v.xml") })));
        }

        [Fact]
        public void UnparsedTextDecodesChecksAndSplitsLines()
        {
            string t = File("t.txt", "\uFEFFone\r\ntwo\rthree\n\nfour\n"), latin = File("l.txt", new byte[] { 0x63, 0x61, 0x66, 0xE9 });
            string ctl = File("c.txt", "a\u0001b"), missing = new Uri(Path.Combine(dir, "none.txt")).AbsoluteUri;
            XPathContext c = Focus(null);
            Assert.Equal("one\ntwo\nthree\n\nfour\n", Fn(c, "unparsed-text", S(t)).Replace("\r\n", "\n").Replace('\r', '\n'));
            Assert.Equal("one,two,three,,four", Fn(c, "unparsed-text-lines", S(t)));
            Assert.Equal("café", Fn(c, "unparsed-text", S(latin), S("iso-8859-1")));
            Assert.Equal("FOUT1190", ErrorCode(() => Fn(c, "unparsed-text", S(latin))));
            Assert.Equal("FOUT1190", ErrorCode(() => Fn(c, "unparsed-text", S(ctl))));
            Assert.Equal("FOUT1190", ErrorCode(() => Fn(c, "unparsed-text", S(t), S("no-such-encoding"))));
            Assert.Equal("FOUT1170", ErrorCode(() => Fn(c, "unparsed-text", S(missing))));
            Assert.Equal("FOUT1170", ErrorCode(() => Fn(c, "unparsed-text-lines", S(t + "#frag"))));
            Assert.Equal("true,false,false,false", Fn(c, "unparsed-text-available", S(t)) + "," + Fn(c, "unparsed-text-available", S(missing))
                + "," + Fn(c, "unparsed-text-available", S(latin)) + "," + Fn(c, "unparsed-text-available", EmptySequence.getInstance()));
        }

        [Fact]
        public void CollectionsAndEnvironment()
        {
            File("coll/b.xml", "<b>B</b>");
            File("coll/a.xml", "<a>A</a>");
            string coll = new Uri(Path.Combine(dir, "coll")).AbsoluteUri;
            Controller controller = new Controller(Config);
            XPathContext c = controller.newXPathContext();
            Assert.Equal("a.xml b.xml", string.Join(" ", Fn(c, "uri-collection", S(coll)).Split(',').Select(u => u.Substring(u.LastIndexOf('/') + 1))));
            Assert.Equal("A,B", Fn(c, "collection", S(coll)));
            Assert.Equal("", Fn(c, "collection", S(CollectionFn.EMPTY_COLLECTION_URI)));
            Assert.Equal("FODC0002", ErrorCode(() => Fn(c, "collection")));
            controller.setDefaultCollection(coll);
            Assert.Equal(Fn(c, "uri-collection", S(coll)), Fn(c, "uri-collection"));

            Environment.SetEnvironmentVariable("FNNODE_TEST_VAR", "v1");
            Assert.Equal("v1|", Fn(c, "environment-variable", S("FNNODE_TEST_VAR")) + "|" + Fn(c, "environment-variable", S("FNNODE_NO_SUCH_VAR")));
            Assert.Contains("FNNODE_TEST_VAR", Fn(c, "available-environment-variables").Split(','));
        }
    }
}
