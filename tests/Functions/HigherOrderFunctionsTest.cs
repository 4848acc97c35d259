using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class HigherOrderFunctionsTest
    {
        internal static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        internal static Sequence Seq(params object[] values) => SequenceExtent.makeSequenceExtent(values.Select(v =>
            v is Item i ? i : v is long l ? Int64Value.makeIntegerValue(l) : v is double d ? new DoubleValue(d) : (Item)new StringValue((string)v)).ToList());

        /// <summary>Items joined by commas; an array shown as [members], a member of other than one item in parentheses, a map as map{key:value...}.</summary>
        internal static string Text(Sequence s) => string.Join(",", s.materialize().asIterable().Select(Render));

        private static string Render(Item i) =>
            i is ArrayItem a ? "[" + string.Join(",", a.members().Select(m => m.getLength() == 1 ? Render(m.head()) : "(" + Text(m) + ")")) + "]"
            : i is Saxon.Hej.ma.map.MapItem m ? "map{" + string.Join(",", m.keyValuePairs().Select(p => p.key.getStringValue() + ":" + Text(p.value))) + "}"
            : i is FunctionItem f ? f.getDescription() : i.getStringValue();

        /// <summary>A function item of the given arity whose body is a delegate.</summary>
        internal static FunctionItem Fn(int arity, Func<Sequence[], Sequence> body) =>
            new CallableFunction((c, a) => body(a), new SpecificFunctionType(Enumerable.Repeat(SequenceType.ANY_SEQUENCE, arity + 1).ToArray()));

        internal static Sequence Call(BuiltInFunctionSet set, string name, params Sequence[] args) =>
            set.makeFunction(name, args.Length).call(Context, args);

        internal static string Code(Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();

        private static Sequence Fn(string name, params Sequence[] args) => Call(XPath31FunctionSet.getInstance(), name, args);

        private static Sequence Concat(Sequence[] a) => new StringValue(string.Concat(a.Select(Text)));

        [Fact]
        public void HigherOrderFunctionsApplyTheirCallbacksInSpecOrder()
        {
            Sequence abc = Seq("a", "b", "c");
            Assert.Equal("a!,b!,c!", Text(Fn("for-each", abc, Fn(1, a => Seq(Text(a[0]) + "!")))));
            Assert.Equal("1,3,5", Text(Fn("filter", Seq(1L, 2L, 3L, 4L, 5L), Fn(1, a => BooleanValue.get(((Int64Value)a[0].head()).longValue() % 2 == 1)))));
            Assert.Equal("zabc", Text(Fn("fold-left", abc, Seq("z"), Fn(2, Concat))));
            Assert.Equal("zcba", Text(Fn("fold-right", abc, Seq("z"), Fn(2, a => Concat(new[] { a[1], a[0] })))));
            Assert.Equal("a1,b2", Text(Fn("for-each-pair", abc, Seq(1L, 2L), Fn(2, Concat))));
            Assert.Equal("xy", Text(Fn("apply", Fn(2, Concat), SimpleArrayItem.of(new GroundedValue[] { new StringValue("x"), new StringValue("y") }))));
            Assert.Equal("FOAP0001", Code(() => Fn("apply", Fn(2, Concat), SimpleArrayItem.EMPTY_ARRAY)));
            // Callbacks of the wrong arity, and predicates that do not return one boolean, are type errors.
            Assert.Equal("XPTY0004", Code(() => Fn("filter", abc, Fn(2, Concat))));
            Assert.Equal("XPTY0004", Code(() => Fn("filter", abc, Fn(1, a => Seq(BooleanValue.TRUE, BooleanValue.TRUE)))));
            Assert.Equal("XPTY0004", Code(() => Fn("fold-left", abc, Seq(), Fn(1, a => a[0]))));
        }

        [Fact]
        public void SortIsStableOrdersKeySequencesAndRejectsIncomparableKeys()
        {
            Assert.Equal("C,a,b", Text(Fn("sort", Seq("b", "a", "C"))));
            Assert.Equal("NaN,-1,2,10", Text(Fn("sort", Seq(10L, double.NaN, 2L, -1L))));
            // Keys compare item by item, a shorter prefix first; equal keys keep the input order.
            Sequence words = Seq("bb", "a", "ab", "b", "ba");
            Assert.Equal("a,ab,b,ba,bb", Text(Fn("sort", words, Seq(), Fn(1, a => Seq(Text(a[0]).Select(ch => (object)ch.ToString()).ToArray())))));
            Assert.Equal("a,b,bb,ab,ba", Text(Fn("sort", words, Seq(), Fn(1, a => Seq((long)Text(a[0]).Length)))));
            Assert.Equal("x,y", Text(Fn("sort", Seq("y", "x"), Seq(), Fn(1, a => Seq(new QNameValue("", NamespaceUri.NULL, "q"), a[0].head())))));
            Assert.Equal("XPTY0004", Code(() => Fn("sort", Seq(1L, "a"))));
            Assert.Equal("XPTY0004", Code(() => Fn("sort", Seq(new QNameValue("", NamespaceUri.NULL, "q"), new QNameValue("", NamespaceUri.NULL, "r")))));
            Assert.Equal("FOCH0002", Code(() => Fn("sort", words, Seq("http://example.com/no-such-collation"))));
        }

        [Fact]
        public void FunctionsAreFoundByNameAndReportNameAndArity()
        {
            Sequence filter = Fn("function-lookup", new QNameValue("fn", NamespaceUri.FN, "filter"), Seq(2L));
            Assert.Equal("2", Text(Fn("function-arity", filter)));
            Assert.Equal("fn:filter", Text(Fn("function-name", filter)));
            Assert.Equal("", Text(Fn("function-name", Fn(1, a => a[0]))));
            Assert.Equal("", Text(Fn("function-lookup", new QNameValue("fn", NamespaceUri.FN, "filter"), Seq(3L))));
            Sequence size = Fn("function-lookup", new QNameValue("map", NamespaceUri.of("http://www.w3.org/2005/xpath-functions/map"), "size"), Seq(1L));
            Assert.Equal("0", Text(Fn("apply", size, SimpleArrayItem.of(new GroundedValue[] { new Saxon.Hej.ma.map.EmptyMap(31) }))));
        }

        [Fact]
        public void RandomNumberGeneratorIsDeterministicForASeed()
        {
            string Run(Sequence seed)
            {
                Saxon.Hej.ma.map.MapItem g = (Saxon.Hej.ma.map.MapItem)Fn("random-number-generator", seed);
                List<string> numbers = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    double n = ((DoubleValue)g.get(new StringValue("number"))).getDoubleValue();
                    Assert.InRange(n, 0.0, 0.9999999999);
                    numbers.Add(n.ToString("R"));
                    g = (Saxon.Hej.ma.map.MapItem)((FunctionItem)g.get(new StringValue("next"))).call(Context, new Sequence[0]);
                }
                Sequence permuted = ((FunctionItem)g.get(new StringValue("permute"))).call(Context, new[] { Seq(1L, 2L, 3L, 4L, 5L, 6L) });
                Assert.Equal("1,2,3,4,5,6", string.Join(",", Text(permuted).Split(',').OrderBy(s => s)));
                return string.Join(" ", numbers) + " " + Text(permuted);
            }
            Assert.Equal(Run(Seq(42L)), Run(Seq(42L)));
            Assert.NotEqual(Run(Seq(42L)), Run(Seq(43L)));
            Assert.Equal(Run(Seq()), Run(Seq()));
        }
    }
}
