using System;
using System.IO;
using System.Linq;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Xunit;
using static Saxon.Tests.Functions.NodeFunctionsTest;

namespace Saxon.Tests.Functions
{
    public class ResourceFunctionsTest : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh directory, removed with
        /// its contents on Dispose.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string File(string name, byte[] content)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, content);
            // An absolute file URI is returned, so it can be placed directly inside XPath string
            // literals.
            return new Uri(path).AbsoluteUri;
        }

        private string File(string name, string content) => File(name, System.Text.Encoding.UTF8.GetBytes(content));

        [Fact]
        public void DocIsStableAndFailuresAreReported()
        {
            // later.xml is not created yet. It must be seen as missing before it is written.
            string a = File("a.xml", "<a>1</a>"), bad = File("bad.xml", "<a>"), later = new Uri(Path.Combine(dir, "later.xml")).AbsoluteUri;
            Controller controller = new Controller(Config);
            // Within one Controller, doc() returns the identical node for the same URI.
            Assert.Equal("true," + a + ",1", X($"doc('{a}') is doc('{a}'), document-uri(doc('{a}')), string(doc('{a}'))", null, controller));
            // A missing, malformed or syntactically invalid URI gives false, never an error.
            Assert.Equal("true,false,false,false", X($"doc-available('{a}'), doc-available('{bad}'), doc-available('{later}'), doc-available('a b:c')", null, controller));
            Assert.Equal("FODC0002", Code($"doc('{bad}')"));
            // A URI with a fragment identifier is FODC0005, even when the file exists.
            Assert.Equal("FODC0005", Code($"doc('{a}#x')"));
            Assert.Equal("FODC0002", Code("doc('relative.xml')"));
            Assert.Equal("", X("doc(())"));

            // A URI found unavailable stays so for the execution, even once the resource appears.
            File("later.xml", "<later/>");
            Assert.Equal("FODC0002", Code($"doc('{later}')", null, controller));
            // A new execution without that Controller does not inherit its record of the failure.
            Assert.Equal("true", X($"doc-available('{later}')"));

            // The execution's resource resolver is asked first.
            controller.setResourceResolver(new ResourceResolverDelegate(r => r.uri == "http://example.com/v.xml" ? new StreamSource(new StringReader("<v>virtual</v>"), r.uri) : null));
            Assert.Equal("virtual", X("string(doc('http://example.com/v.xml'))", null, controller));
        }

        [Fact]
        public void UnparsedTextDecodesChecksAndSplitsLines()
        {
            // t.txt starts with a BOM and mixes CRLF, CR and LF endings. l.txt is readable only as
            // ISO-8859-1.
            string t = File("t.txt", "\uFEFFone\r\ntwo\rthree\n\nfour\n"), latin = File("l.txt", new byte[] { 0x63, 0x61, 0x66, 0xE9 });
            string ctl = File("c.txt", "a\u0001b"), missing = new Uri(Path.Combine(dir, "none.txt")).AbsoluteUri;
            // Line endings are normalised before comparing, so the check covers only BOM removal
            // and content.
            Assert.Equal("one\ntwo\nthree\n\nfour\n", X($"unparsed-text('{t}')").Replace("\r\n", "\n").Replace('\r', '\n'));
            // The final newline adds no empty line, but the blank line in the middle does.
            Assert.Equal("one,two,three,,four", X($"unparsed-text-lines('{t}')"));
            Assert.Equal("café", X($"unparsed-text('{latin}', 'iso-8859-1')"));
            Assert.Equal("FOUT1190", Code($"unparsed-text('{latin}')"));
            // U+0001 is not an XML 1.0 character, so it fails like a decoding error.
            Assert.Equal("FOUT1190", Code($"unparsed-text('{ctl}')"));
            Assert.Equal("FOUT1190", Code($"unparsed-text('{t}', 'no-such-encoding')"));
            Assert.Equal("FOUT1170", Code($"unparsed-text('{missing}')"));
            Assert.Equal("FOUT1170", Code($"unparsed-text-lines('{t}#frag')"));
            // Wrong encoding and empty input both give false rather than raising.
            Assert.Equal("true,false,false,false", X($"unparsed-text-available('{t}'), unparsed-text-available('{missing}'), unparsed-text-available('{latin}'), unparsed-text-available(())"));
        }

        [Fact]
        public void CollectionsAndEnvironment()
        {
            File("coll/b.xml", "<b>B</b>");
            File("coll/a.xml", "<a>A</a>");
            string coll = new Uri(Path.Combine(dir, "coll")).AbsoluteUri;
            // Only file names are compared. Order is a then b, although b.xml was written first.
            Assert.Equal("a.xml b.xml", string.Join(" ", X($"uri-collection('{coll}')").Split(',').Select(u => u.Substring(u.LastIndexOf('/') + 1))));
            Assert.Equal("A,B", X($"collection('{coll}') ! string()"));
            Assert.Equal("", X($"collection('{CollectionFn.EMPTY_COLLECTION_URI}')"));
            // Without a default collection, collection() is FODC0002.
            Assert.Equal("FODC0002", Code("collection()"));
            Controller controller = new Controller(Config);
            controller.setDefaultCollection(coll);
            Assert.Equal("true", X($"deep-equal(uri-collection(), uri-collection('{coll}'))", null, controller));

            Environment.SetEnvironmentVariable("FNNODE_TEST_VAR", "v1");
            Assert.Equal("v1,true,true", X("environment-variable('FNNODE_TEST_VAR'), empty(environment-variable('FNNODE_NO_SUCH_VAR')), 'FNNODE_TEST_VAR' = available-environment-variables()"));
        }
    }
}
