using System.Collections.Generic;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class HigherOrderFunctionsTest
    {
        private static readonly Configuration Config = new Configuration();

        /// <summary>
        /// The result of an expression, items joined by commas:
        /// an array as [members], a member of other than one item in parentheses, a map as map{key:value,...}.
        /// </summary>
        internal static string Eval(string xpath) => string.Join(",", Items(xpath).Select(Render));

        /// <summary>
        /// The dynamic context has no context item, so an expression that needs one, such as name()
        /// or position(), fails with XPDY0002.
        /// </summary>
        internal static IList<Item> Items(string xpath)
        {
            XPathExpression exp = new XPathEvaluator(Config).createExpression(xpath);
            return exp.evaluate(exp.createDynamicContext(null));
        }

        /// <summary>
        /// A one-item array member shows bare and any other member in parentheses, so a JSON null
        /// member shows as "()". A map value shows its items joined by commas with no brackets.
        /// </summary>
        private static string Render(Item i) =>
            i is ArrayItem a ? "[" + string.Join(",", a.members().Select(m => m.getLength() == 1 ? Render(m.head()) : "(" + string.Join(",", m.asIterable().Select(Render)) + ")")) + "]"
            : i is MapItem m ? "map{" + string.Join(",", m.keyValuePairs().Select(p => p.key.getStringValue() + ":" + string.Join(",", p.value.asIterable().Select(Render)))) + "}"
            : i is FunctionItem f ? f.getDescription() : i.getStringValue();

        /// <summary>
        /// ThrowsAny also accepts subclasses of XPathException. Only the local part of the error
        /// code is compared, so the code's namespace is never checked.
        /// </summary>
        internal static string Code(string xpath) => Assert.ThrowsAny<XPathException>(() => Eval(xpath)).getErrorCodeQName().getLocalPart();

        [Fact]
        public void HigherOrderFunctionsApplyTheirCallbacksInSpecOrder()
        {
            Assert.Equal("2,4,6", Eval("for-each(1 to 3, function($x) { $x * 2 })"));
            Assert.Equal("1,3,5", Eval("filter(1 to 5, function($x) { $x mod 2 = 1 })"));
            // ((0*10+1)*10+2)*10+3 = 123, so the callback sees the items left to right.
            Assert.Equal("123", Eval("fold-left(1 to 3, 0, function($acc, $x) { $acc * 10 + $x })"));
            // f(1, f(2, f(3, 0))): f(3,0)=3, f(2,3)=32, f(1,32)=321, so the last item is combined
            // first.
            Assert.Equal("321", Eval("fold-right(1 to 3, 0, function($x, $acc) { $acc * 10 + $x })"));
            // The pairing stops at the shorter input: 1+10 and 2+20, and 3 is dropped.
            Assert.Equal("11,22", Eval("for-each-pair(1 to 3, (10, 20), function($a, $b) { $a + $b })"));
            Assert.Equal("3", Eval("apply(function($a, $b) { $a - $b }, [5, 2])"));
            // The array has one member but the function takes two arguments, which raises a
            // dynamic error rather than a type error.
            Assert.Equal("FOAP0001", Code("apply(function($a, $b) { $a - $b }, [5])"));
            // Callbacks of the wrong arity, and predicates that do not return one boolean, are type errors.
            Assert.Equal("XPTY0004", Code("filter(1 to 3, function($a, $b) { true() })"));
            Assert.Equal("XPTY0004", Code("filter(1 to 3, function($a) { (true(), true()) })"));
            Assert.Equal("XPTY0004", Code("fold-left(1 to 3, 0, function($a) { $a })"));
            // Arguments are coerced to the callback's parameter types: untyped values cast, others must match.
            Assert.Equal("2", Eval("for-each(parse-xml('<a>1</a>')/a, function($x as xs:integer) { $x + 1 })"));
            Assert.Equal("XPTY0004", Code("filter((1, 2), function($x as xs:string) { true() })"));
        }

        [Fact]
        public void SortIsStableOrdersKeySequencesAndRejectsIncomparableKeys()
        {
            // The default collation compares codepoints, so upper-case 'C' sorts before 'a'.
            Assert.Equal("C,a,b", Eval("sort(('b', 'a', 'C'))"));
            // NaN sorts before every other number.
            Assert.Equal("NaN,-1,2,10", Eval("sort((10, 'NaN' cast as xs:double, 2, -1))"));
            // Keys compare item by item, a shorter prefix first; equal keys keep the input order.
            Assert.Equal("a,ab,b,ba,bb", Eval("sort(('bb', 'a', 'ab', 'b', 'ba'), (), map{'a': 1, 'ab': (1, 2), 'b': 2, 'ba': (2, 1), 'bb': (2, 2)})"));
            // Key 1 holds a and b; key 2 holds bb, ab and ba in input order.
            Assert.Equal("a,b,bb,ab,ba", Eval("sort(('bb', 'a', 'ab', 'b', 'ba'), (), map{'a': 1, 'ab': 2, 'b': 1, 'ba': 2, 'bb': 2})"));
            // The QName items of both keys are equal, so the string items decide the order; equal
            // QNames do not need an ordering.
            Assert.Equal("x,y", Eval("sort(('y', 'x'), (), function($s) { function-name(sort#1), $s })"));
            Assert.Equal("XPTY0004", Code("sort((1, 'a'))"));
            // Two different QNames have no ordering, so comparing them is a type error.
            Assert.Equal("XPTY0004", Code("sort((function-name(sort#1), function-name(filter#2)))"));
            Assert.Equal("FOCH0002", Code("sort(('a', 'b'), 'http://example.com/no-such-collation')"));
        }

        [Fact]
        public void FunctionsAreFoundByNameAndReportNameAndArity()
        {
            Assert.Equal("fn:filter,2,0", Eval("function-name(filter#2), function-arity(map:get#2), count(function-name(function($x) { $x }))"));
            Assert.Equal("3,4", Eval("function-lookup(function-name(filter#2), 2)(1 to 4, function($x) { $x > 2 })"));
            // No filter function takes three arguments, so the result is an empty sequence, not an
            // error.
            Assert.Equal("0", Eval("count(function-lookup(function-name(filter#2), 3))"));
            // The lookup also finds constructor functions such as xs:integer#1.
            Assert.Equal("1,5", Eval("function-lookup(xs:QName('map:get'), 2)(map{'a': 1}, 'a'), function-lookup(xs:QName('xs:integer'), 1)('5') + 0"));
            // A dynamic call on function-lookup has no static context of its own: it finds the built-in functions.
            Assert.Equal("2", Eval("function-lookup#2(function-name(map:size#1), 1)(map{1: 1, 2: 2})"));
        }

        [Fact]
        public void RandomNumberGeneratorIsDeterministicForASeed()
        {
            const string run = "let $g := random-number-generator({0}) return ($g?number, $g?next()?number, $g?next()?next()?number, $g?permute(1 to 6))";
            string seeded = Eval(string.Format(run, 42));
            string[] parts = seeded.Split(',');
            // The first three numbers must lie in [0, 1).
            Assert.All(parts.Take(3), n => Assert.InRange(double.Parse(n, System.Globalization.CultureInfo.InvariantCulture), 0.0, 0.9999999999));
            // The permutation is checked by sorting it as strings, which works only because every
            // value is a single digit.
            Assert.Equal("1,2,3,4,5,6", string.Join(",", parts.Skip(3).OrderBy(s => s)));
            Assert.Equal(seeded, Eval(string.Format(run, 42)));
            Assert.NotEqual(seeded, Eval(string.Format(run, 43)));
            // Within one evaluation, two unseeded generators are expected to produce the same
            // first number.
            Assert.Equal("true", Eval("let $a := random-number-generator(), $b := random-number-generator() return $a?number = $b?number"));
        }
    }
}
