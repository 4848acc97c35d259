using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Saxon.Tests.Sxpath;
using Xunit;

namespace Saxon.Tests.Patterns
{
    public class PatternParserTest
    {
        private static readonly Configuration Config = new Configuration();
        /// <summary>
        /// Books in document order: 2001/B, 1999/A, 2010/C.
        /// </summary>
        private static readonly NodeInfo Doc =
            XPathEvaluatorTest.Doc("<lib><book year='2001'><t>B</t></book><book year='1999'><t>A</t></book><book year='2010'><t>C</t></book></lib>");

        private static Pattern Parse(string pattern)
        {
            IndependentContext env = new IndependentContext(Config);
            // Parsing runs to end of input, so trailing text such as a dangling slash is an error.
            return (Pattern)Config.newExpressionParser("PATTERN", false, env).parse(pattern, 0, Saxon.Hej.expr.parser.Tokenizer.END_OF_INPUT, env);
        }

        /// <summary>The nodes of the document (attributes included) that match, as name or text plus string value.</summary>
        private static string Matching(string pattern)
        {
            Pattern p = Parse(pattern);
            XPathContext context = new Controller(Config).newXPathContext();
            // The document node first, then descendants in document order. Each element is
            // followed by its attributes, since only elements have any to add.
            var nodes = new[] { Doc }.Concat(Enumerate(Doc.iterateDescendantAxis(null)))
                .SelectMany(n => new[] { n }.Concat(n.getNodeKind() == 1 ? Enumerate(n.iterateAttributeAxis(null)) : new NodeInfo[0]));
            // "#" stands for nodes with no local name (document, text). So "/" gives "#BAC", the
            // document's string value.
            return string.Join(" ", nodes.Where(n => p.matches(n, context)).Select(n => (n.getLocalPart().Length == 0 ? "#" : n.getLocalPart()) + n.getStringValue()));
        }

        private static System.Collections.Generic.IEnumerable<NodeInfo> Enumerate(SequenceIterator iter)
        {
            for (Item i; (i = iter.next()) != null;)
            {
                yield return (NodeInfo)i;
            }
        }

        [Fact]
        public void PathPatternsMatchTheNodesTheySelect()
        {
            Assert.Equal("#BAC", Matching("/"));
            Assert.Equal("libBAC", Matching("/lib"));
            Assert.Equal("tB tA tC", Matching("//t"));
            // The second book is the 1999 one, so only its t, "A", matches.
            Assert.Equal("tA", Matching("lib//book[2]/t"));
            Assert.Equal("bookA", Matching("book[t = 'A']"));
            // a predicate that may be a number is applied among the siblings on the axis
            Assert.Equal("bookA", Matching("book[1 + 1]"));
            Assert.Equal("year2001 year1999 year2010", Matching("@year"));
            Assert.Equal("year1999", Matching("book[t = 'A']/attribute::year"));
            Assert.Equal("#B #A #C", Matching("text()"));
            Assert.Equal("tB #B tA #A tC #C", Matching("child::t | t/node()"));
            // lib/book[1] is the 2001 book, leaving A and C.
            Assert.Equal("bookA bookC", Matching("book except lib/book[1]"));
            Assert.Equal("bookB", Matching("(book intersect self::*[@year = 2001])"));
        }

        [Fact]
        public void PredicatePatternsMatchAtomicValues()
        {
            // A predicate pattern on "." can match atomic values as well as nodes.
            Pattern p = Parse(".[. instance of xs:integer]");
            XPathContext context = new Controller(Config).newXPathContext();
            Assert.True(p.matches(Int64Value.makeIntegerValue(5), context));
            Assert.False(p.matches(new StringValue("5"), context));
            Assert.Equal(".[. instance of xs:integer]", p.getOriginalText());
        }

        [Fact]
        public void OnlyPatternSyntaxIsAccepted()
        {
            // Reverse axes, unclosed predicates, arithmetic and a trailing slash are not pattern
            // syntax; each must fail with XPST0003.
            foreach (string bad in new[] { "ancestor::x", "book[", "1 + 2", "book/" })
            {
                Assert.Equal("XPST0003", Assert.Throws<XPathException>(() => Parse(bad)).getErrorCodeQName().getLocalPart());
            }
        }
    }
}
