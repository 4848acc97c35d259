using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class NumberDateFunctionsTest
    {
        private static readonly Configuration Config = new Configuration();
        private static readonly XPathContext Context = new Controller(Config).newXPathContext();

        private static AtomicValue V(string lexical, BuiltInAtomicType type) =>
            type.getStringConverter(Config.getConversionRules()).convertString(StringView.of(lexical)).asAtomic();

        private static AtomicValue I(long n) => Int64Value.makeIntegerValue(n);

        private static AtomicValue S(string s) => new StringValue(s);

        private static Sequence Seq(params Item[] items) => SequenceExtent.makeSequenceExtent(new List<Item>(items));

        private static Sequence Empty => EmptySequence.getInstance();

        private static Sequence Eval(BuiltInFunctionSet set, string name, Sequence[] args) =>
            set.makeFunction(name, args.Length).call(Context, args);

        /// <summary>The items of the result as "type value" pairs joined by commas (the type only for a single atomic result of the given kind).</summary>
        private static string Call(string name, params Sequence[] args)
        {
            List<string> parts = new List<string>();
            SequenceIterator iter = Eval(XPath31FunctionSet.getInstance(), name, args).iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                parts.Add(item.getStringValue());
            }
            return string.Join(",", parts);
        }

        private static string Typed(string name, params Sequence[] args)
        {
            AtomicValue v = (AtomicValue)Eval(XPath31FunctionSet.getInstance(), name, args).head();
            return ((SchemaType)v.getItemType()).getDisplayName() + " " + v.getStringValue();
        }

        private static string Error(string name, params Sequence[] args) =>
            Assert.ThrowsAny<XPathException>(() => Call(name, args)).getErrorCodeQName().getLocalPart();

        [Fact]
        public void NumericFunctionsKeepThePrimitiveType()
        {
            Assert.Equal("xs:integer 3", Typed("abs", V("-3", BuiltInAtomicType.SHORT)));
            Assert.Equal("xs:decimal -1", Typed("ceiling", V("-1.5", BuiltInAtomicType.DECIMAL)));
            Assert.Equal("xs:double 2", Typed("floor", new DoubleValue(2.5)));
            Assert.Equal("", Call("abs", Empty));
            Assert.Equal("xs:double 12", Typed("number", S("12")));
            Assert.Equal("NaN,NaN,1", Call("number", S("x")) + "," + Call("number", Empty) + "," + Call("number", BooleanValue.TRUE));
        }

        [Fact]
        public void SumAndAvgPromoteAndCheckTypes()
        {
            Assert.Equal("xs:decimal 3.5", Typed("sum", Seq(I(1), V("2.5", BuiltInAtomicType.DECIMAL))));
            Assert.Equal("xs:double 4", Typed("sum", Seq(I(1), new UntypedAtomicValue(StringView.of("3")))));
            Assert.Equal("0", Call("sum", Empty));
            Assert.Equal("", Call("sum", Empty, Empty));
            Assert.Equal("PT1H30M", Call("sum", Seq(V("PT1H", BuiltInAtomicType.DAY_TIME_DURATION), V("PT30M", BuiltInAtomicType.DAY_TIME_DURATION))));
            Assert.Equal("xs:decimal 1.5", Typed("avg", Seq(I(1), I(2))));
            Assert.Equal("P1Y", Call("avg", Seq(V("P2Y", BuiltInAtomicType.YEAR_MONTH_DURATION), V("P0M", BuiltInAtomicType.YEAR_MONTH_DURATION))));
            Assert.Equal("", Call("avg", Empty));
            Assert.Equal("FORG0006", Error("sum", Seq(I(1), S("a"))));
            Assert.Equal("FORG0006", Error("avg", Seq(V("P1Y", BuiltInAtomicType.YEAR_MONTH_DURATION), V("PT1H", BuiltInAtomicType.DAY_TIME_DURATION))));
            Assert.Equal("FORG0006", Error("sum", Seq(V("P1D", BuiltInAtomicType.DURATION))));
            Assert.Equal("FORG0001", Error("sum", Seq(new UntypedAtomicValue(StringView.of("x")))));
        }

        [Fact]
        public void MinAndMaxPromoteCompareAndRejectMixedTypes()
        {
            Assert.Equal("xs:double 3", Typed("max", Seq(I(3), new DoubleValue(2.5))));
            Assert.Equal("xs:decimal 1", Typed("min", Seq(I(1), V("2.5", BuiltInAtomicType.DECIMAL))));
            Assert.Equal("NaN", Call("max", Seq(I(3), DoubleValue.NaN, I(5))));
            Assert.Equal("xs:string b", Typed("max", Seq(new AnyURIValue("b"), S("a"))));
            Assert.Equal("xs:anyURI a", Typed("min", Seq(new AnyURIValue("b"), new AnyURIValue("a"))));
            Assert.Equal("2001-12-31T23:00:00-02:00", Call("max", Seq(V("2002-01-01T00:00:00Z", BuiltInAtomicType.DATE_TIME), V("2001-12-31T23:00:00-02:00", BuiltInAtomicType.DATE_TIME))));
            Assert.Equal("B", Call("min", Seq(S("a"), S("B")), S(NamespaceConstantCodepoint)));
            Assert.Equal("", Call("min", Empty));
            Assert.Equal("FORG0006", Error("max", Seq(I(1), S("a"))));
            Assert.Equal("FORG0006", Error("min", Seq(new QNameValue("", NamespaceUri.NULL, "q"))));
            Assert.Equal("FORG0006", Error("max", Seq(V("P1Y", BuiltInAtomicType.YEAR_MONTH_DURATION), V("P1D", BuiltInAtomicType.DAY_TIME_DURATION))));
            Assert.Equal("FOCH0002", Error("max", Seq(S("a")), S("http://example.com/no-such-collation")));
        }

        private const string NamespaceConstantCodepoint = "http://www.w3.org/2005/xpath-functions/collation/codepoint";
    }
}
