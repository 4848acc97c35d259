using System.IO;
using System.Linq;
using System.Xml;
using Saxon.Hej;
using Saxon.Eej.functions.registry;
using Saxon.Hej.@event;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pull;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Xunit;

namespace Saxon.Tests.Sxpath
{
    /// <summary>
    /// Each test evaluates XPath against one shared tiny-tree document. Results are compared as the
    /// items' string values joined by single spaces.
    /// </summary>
    public class XPathEvaluatorTest
    {
        private static readonly Configuration Config = new Configuration();

        internal static NodeInfo Doc(string xml)
        {
            PullSource source = new PullSource(new DotNetPullProvider(XmlReader.Create(new StringReader(xml), new XmlReaderSettings(), "file:///in.xml")));
            TinyBuilder builder = new TinyBuilder(Config.makePipelineConfiguration());
            Sender.send(source, builder, null);
            return builder.getCurrentRoot();
        }

        /// <summary>
        /// Document order is B, A, C, with years 2001, 1999, 2010, so document order, title order
        /// and year order all differ.
        /// </summary>
        private static readonly NodeInfo Books =
            Doc("<lib><book year='2001'><t>B</t></book><book year='1999'><t>A</t></book><book year='2010'><t>C</t></book></lib>");

        private static XPathEvaluator Evaluator() => new XPathEvaluator(Config);

        /// <summary>The string values of the result items, space-separated, with the test document as context item.</summary>
        internal static string Eval(string xpath, XPathEvaluator xpe = null)
        {
            XPathExpression exp = (xpe ?? Evaluator()).createExpression(xpath);
            // An empty result gives the empty string, because Join over no items returns "".
            return string.Join(" ", exp.evaluate(exp.createDynamicContext(Books)).Select(i => i.getStringValue()));
        }

        /// <summary>
        /// ThrowsAny also accepts subclasses of XPathException.
        /// </summary>
        internal static XPathException Error(string xpath) => Assert.ThrowsAny<XPathException>(() => Eval(xpath));

        internal static string Code(string xpath) => Error(xpath).getErrorCodeQName().getLocalPart();

        [Fact]
        public void PathsAxesAndPredicates()
        {
            Assert.Equal("B A C", Eval("/lib/book/t"));
            Assert.Equal("C", Eval("lib/book[3]/t"));
            Assert.Equal("A", Eval("//book[@year < 2000]/t"));
            Assert.Equal("1999", Eval("//t[. eq 'A']/../@year"));
            Assert.Equal("2010", Eval("(//book)[3]/attribute::year"));
            // a predicate on a reverse axis counts back from the context node
            Assert.Equal("BAC", Eval("(//t)[1]/ancestor::*[2]"));
            // (//t)[3] is "C". The nearest preceding t is "A", not "B", because position 1 on this
            // reverse axis is the closest node.
            Assert.Equal("A", Eval("(//t)[3]/preceding::t[1]"));
            Assert.Equal("B C", Eval("//t except //book[2]/t"));
            // Union removes duplicates, so the same node selected twice yields one item.
            Assert.Equal("A", Eval("//book[2]/t | //book[2]/t"));
            Assert.Equal("B", Eval("/*/*[1]/*:t"));
            // the namespace axis: the xml namespace is always in scope; its node precedes the element's content
            Assert.Equal("xml B true", Eval("/lib/namespace::*/name(), /lib/namespace::xml/following::t[1], /lib/namespace::xml << /lib/book[1]"));
        }

        [Fact]
        public void OperatorsHaveTheirPrecedence()
        {
            // idiv truncates toward zero: -5 idiv 2 is -2, not -3.
            Assert.Equal("14 20 -2 1", Eval("2 + 3 * 4, (2 + 3) * 4, -5 idiv 2, 7 mod 3"));
            // A general = is true if any pair matches, so 1 = (1, 2) is true. "and" binds tighter
            // than "or".
            Assert.Equal("true false", Eval("1 = (1, 2) and 2 != 3 or 1 = 2, 1 eq 2 or 2 lt 1"));
            Assert.Equal("1 2 3 10 20 B-2001", Eval("1 to 3, (1, 2) ! (. * 10), (//t)[1] || '-' || (//@year)[1]"));
            Assert.Equal("true false 5 true false 2", Eval(
                "3 instance of xs:integer, 3 instance of xs:string+, '5' cast as xs:integer, '5' castable as xs:integer, 'x' castable as xs:integer?, 2 treat as xs:decimal"));
            Assert.Equal("XPDY0050", Code("'x' treat as xs:integer"));
            // Comparison operators do not chain, so a second = is a syntax error.
            Assert.Equal("XPST0003", Code("1 = 2 = 3"));
        }

        [Fact]
        public void VariablesAndRangeExpressions()
        {
            XPathEvaluator xpe = Evaluator();
            XPathVariable v = xpe.getStaticContext().declareVariable(NamespaceUri.NULL, "n");
            XPathExpression exp = xpe.createExpression("for $i in 1 to $n, $j in ($i, 10) return $i * $j");
            XPathDynamicContext dc = exp.createDynamicContext();
            // With $n = 2: $i = 1 pairs with (1, 10) to give 1 10, and $i = 2 pairs with (2, 10)
            // to give 4 20.
            dc.setVariable(v, Int64Value.makeIntegerValue(2));
            Assert.Equal("1 10 4 20", string.Join(" ", exp.evaluate(dc).Select(i => i.getStringValue())));
            // A fresh dynamic context leaves $n unbound, and evaluation fails with XPDY0002.
            Assert.Equal("XPDY0002", Assert.Throws<XPathException>(() => exp.evaluate(exp.createDynamicContext())).getErrorCodeQName().getLocalPart());
            Assert.Equal("3 true false", Eval("let $a := 1, $b := $a + 1 return $a + $b, some $x in //@year satisfies $x = 1999, every $x in //@year satisfies $x > 2000"));
            Assert.Equal("yes", Eval("if (//book[t = 'C']) then 'yes' else 'no'"));
            Assert.Equal("XPST0008", Code("$undeclared"));
        }

        [Fact]
        public void FunctionCallsBindThroughTheLibraryAndCoerceArguments()
        {
            Assert.Equal("3", Eval("count(//book)"));
            // the attribute is atomized and its untypedAtomic value cast to the declared xs:double
            Assert.Equal("A", Eval("//book[round(@year) = 1999]/t"));
            Assert.Equal("3 1999", Eval("count#1(//t), round#1(//book[2]/@year)"));
            Assert.Equal("XPST0017", Code("count(1, 2)"));
            Assert.Equal("XPST0017", Code("nothing#0"));
            // Only untypedAtomic is cast to the declared xs:double. A string literal is not, so
            // the call is a type error.
            Assert.Equal("XPTY0004", Code("round('1.5')"));
        }

        [Fact]
        public void MapsArraysAndLookups()
        {
            Assert.Equal("2 1 2", Eval("map { 'a' : 1, 'b' : 2 }?b, map { 'a' : 1, 'b' : 2 }?('a', 'b')"));
            Assert.Equal("20 20 30 3", Eval("[10, 20, 30](2), [10, 20, 30]?(2 to 3), count(array { 1 to 3 }?*)"));
            // The first ?* yields the two inner arrays, the second flattens them to 1 2 3, and the
            // predicate keeps 2 3.
            Assert.Equal("2 3", Eval("[[1, 2], [3]]?*?*[. > 1]"));
            Assert.Equal("y", Eval("(map { 1 : 'x' }, map { 1 : 'y' })[?1 = 'y']?1"));
            Assert.Equal("XQDY0137", Code("map { 1 : 'x', 1 : 'y' }"));
            // Arrays are 1-based, so index 3 on a two-member array is out of bounds.
            Assert.Equal("FOAY0001", Code("[1, 2]?3"));
            // A lookup on something that is neither a map nor an array is a type error.
            Assert.Equal("XPTY0004", Code("(1, 2)?1"));
        }

        [Fact]
        public void InlineAndHigherOrderFunctions()
        {
            Assert.Equal("7", Eval("let $f := function($x as xs:integer) as xs:integer { $x + 1 } return $f(6)"));
            // a closure: the inline function captures $k and the for variable $i
            Assert.Equal("11 12", Eval("let $k := 10 return for $i in 1 to 2 return (function($x) { $x + $k })($i)"));
            Assert.Equal("11", Eval("let $add := function($a, $b) { $a + $b }, $inc := $add(?, 10) return $inc(1)"));
            // The arrow passes its left operand as the first argument: 3 => $mul(4) is $mul(3, 4)
            // = 12.
            Assert.Equal("12 3", Eval("let $mul := function($a, $b) { $a * $b } return (3 => $mul(4), (1, 2, 3) => count())"));
            Assert.Equal("3", Eval("map { 'f' : function($a, $b) { $a + $b } }?f(1, 2)"));
            Assert.Equal("XPTY0004", Code("function($x) { $x }(1, 2)"));
            Assert.Equal("XPTY0004", Code("function($x) as xs:string { $x }(1)"));
            // An inline function body has no context item, even when the caller has one.
            Assert.Equal("XPDY0002", Code("function() { . }()"));
        }

        [Fact]
        public void EachFunctionLibraryIsReached()
        {
            Assert.Equal("3 2 2 3 A", Eval("count(//book), math:sqrt(4), map:size(map { 1 : 2, 3 : 4 }), array:size([1, 2, 3]), upper-case('a')"));
            XPathEvaluator xpe = Evaluator();
            // slice is found only at language level 40 with the 4.0 function set in the library
            // list.
            xpe.getStaticContext().setXPathLanguageLevel(40);
            FunctionLibraryList functions = new FunctionLibraryList();
            functions.addFunctionLibrary(XPath40FunctionSet.getInstance());
            functions.addFunctionLibrary(Config.makeStandardFunctionLibrary(40));
            xpe.getStaticContext().setFunctionLibrary(functions);
            // Items B A C. Start -1 is the last item and step -2 walks back, so positions 3 then 1
            // give C B.
            Assert.Equal("C B", Eval("slice(//t, -1, 1, -2)", xpe));
            // Code uses a fresh evaluator at the default level, where slice is unknown.
            Assert.Equal("XPST0017", Code("slice(//t, 2)"));
        }

        [Fact]
        public void FLWORExpressionsAtLanguageLevel40()
        {
            XPathEvaluator xpe = Evaluator();
            xpe.getStaticContext().setXPathLanguageLevel(40);
            Assert.Equal("A B C", Eval("for $b in //book order by $b/t return $b/t", xpe));
            // $i is the position before where filters: positions 1 (2001) and 3 (2010) survive and
            // are then sorted by year descending.
            Assert.Equal("3 2010 1 2001", Eval("for $b at $i in //book let $y := $b/@year where $y > 2000 order by $y descending return ($i, $y)", xpe));
            // @none is empty for every book, so the first key ties and the descending title key
            // decides.
            Assert.Equal("C B A", Eval("for $b in //book order by $b/@none empty greatest, $b/t descending return $b/t", xpe));
            // count numbers tuples after sorting: 3 gets 1, 2 gets 2, 1 gets 3.
            Assert.Equal("13 22 31", Eval("for $x in (3, 1, 2) order by $x descending count $n return $n * 10 + $x", xpe));
            // Odd values 1, 3, 5 form key 1 with count 3. The even value 2 forms key 0 with count
            // 1.
            Assert.Equal("0 1 1 3", Eval("for $x in (1, 2, 3, 5) group by $k := $x mod 2 order by $k return ($k, count($x))", xpe));
            // $e is the end item: windows close after 2 and 4, giving (1,2), (3,4); the unclosed
            // (5) is still returned.
            Assert.Equal("2 2 1", Eval("for tumbling window $w in 1 to 5 start when 1 = 1 end at $e when $e mod 2 = 0 return count($w)", xpe));
            // At the default level, order by inside a for expression is a syntax error.
            Assert.Equal("XPST0003", Code("for $x in 1 order by $x return $x"));
        }

        [Fact]
        public void ASyntaxErrorIsXPST0003AtItsPosition()
        {
            XPathException e = Error("1 +\n  (2 * )");
            Assert.Equal("XPST0003", e.getErrorCodeQName().getLocalPart());
            Assert.Contains("line 2, column 8", e.Message);
            Assert.Equal(2, e.getLocator().getLineNumber());
            Assert.Equal(8, e.getLocator().getColumnNumber());
            Assert.Equal("XPST0003", Code("//book[1"));
            Assert.Equal("XPST0003", Code("'unterminated"));
        }

        [Fact]
        public void DynamicErrorsKeepTheirCodes()
        {
            Assert.Equal("FOAR0001", Code("1 idiv 0"));
            Assert.Equal("XPTY0004", Code("'a' + 1"));
            XPathExpression exp = Evaluator().createExpression("//book");
            // //book needs a context node to find its root. Without one it fails with XPDY0002.
            Assert.Equal("XPDY0002", Assert.ThrowsAny<XPathException>(() => exp.evaluate(exp.createDynamicContext())).getErrorCodeQName().getLocalPart());
        }
    }
}
