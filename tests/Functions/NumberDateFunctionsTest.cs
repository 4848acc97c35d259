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
            Assert.True(Config.getTypeHierarchy().isSubType(BuiltInAtomicType.SHORT, NumericType.getInstance()));
            Assert.False(Config.getTypeHierarchy().isSubType(NumericType.getInstance(), BuiltInAtomicType.DECIMAL));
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

        [Fact]
        public void ComponentAccessorsAdjustmentAndCurrentDateTime()
        {
            AtomicValue dt = V("2002-03-07T10:09:05.5-05:00", BuiltInAtomicType.DATE_TIME);
            Assert.Equal("2002,3,7,10,9,5.5,-PT5H", string.Join(",", Call("year-from-dateTime", dt), Call("month-from-dateTime", dt), Call("day-from-dateTime", dt),
                Call("hours-from-dateTime", dt), Call("minutes-from-dateTime", dt), Call("seconds-from-dateTime", dt), Call("timezone-from-dateTime", dt)));
            Assert.Equal("", Call("timezone-from-date", V("2002-03-07", BuiltInAtomicType.DATE)));
            Assert.Equal("-1,-2,-3,-10,-30,-1.5", string.Join(",", Call("years-from-duration", V("-P1Y2M3DT10H30M1.5S", BuiltInAtomicType.DURATION)),
                Call("months-from-duration", V("-P1Y2M", BuiltInAtomicType.DURATION)), Call("days-from-duration", V("-P3DT10H", BuiltInAtomicType.DURATION)),
                Call("hours-from-duration", V("-PT10H30M", BuiltInAtomicType.DURATION)), Call("minutes-from-duration", V("-PT10H30M", BuiltInAtomicType.DURATION)),
                Call("seconds-from-duration", V("-PT1.5S", BuiltInAtomicType.DURATION))));

            Assert.Equal("2002-03-07T20:39:05.5+05:30", Call("adjust-dateTime-to-timezone", dt, V("PT5H30M", BuiltInAtomicType.DAY_TIME_DURATION)));
            Assert.Equal("2002-03-07T10:09:05.5", Call("adjust-dateTime-to-timezone", dt, Empty));
            Assert.Equal("2002-03-06-10:00", Call("adjust-date-to-timezone", V("2002-03-07-05:00", BuiltInAtomicType.DATE), V("-PT10H", BuiltInAtomicType.DAY_TIME_DURATION)));
            Assert.Equal("10:00:00+01:00", Call("adjust-time-to-timezone", V("10:00:00", BuiltInAtomicType.TIME), V("PT1H", BuiltInAtomicType.DAY_TIME_DURATION)));
            Assert.Equal("FODT0003", Error("adjust-time-to-timezone", V("10:00:00", BuiltInAtomicType.TIME), V("PT15H", BuiltInAtomicType.DAY_TIME_DURATION)));
            Assert.Equal("FODT0003", Error("adjust-time-to-timezone", V("10:00:00", BuiltInAtomicType.TIME), V("PT1H0.5S", BuiltInAtomicType.DAY_TIME_DURATION)));

            Assert.Equal("1999-12-31T12:00:00Z", Call("dateTime", V("1999-12-31", BuiltInAtomicType.DATE), V("12:00:00Z", BuiltInAtomicType.TIME)));
            Assert.Equal("FORG0008", Error("dateTime", V("1999-12-31+01:00", BuiltInAtomicType.DATE), V("12:00:00Z", BuiltInAtomicType.TIME)));

            Assert.StartsWith("xs:dateTimeStamp", Typed("current-dateTime"));
            string now = Call("current-dateTime");
            Assert.Equal(now, Call("current-dateTime"));
            Assert.StartsWith(Call("current-date").Substring(0, 10), now);
            Assert.Equal(Call("implicit-timezone"), Call("timezone-from-dateTime", Context.getCurrentDateTime()));
            Assert.Equal(Call("adjust-time-to-timezone", V("10:00:00", BuiltInAtomicType.TIME)),
                Call("adjust-time-to-timezone", V("10:00:00", BuiltInAtomicType.TIME), Eval(XPath31FunctionSet.getInstance(), "implicit-timezone", new Sequence[0])));
        }

        [Fact]
        public void FormatIntegerPictures()
        {
            string F(long n, string picture, string lang = null) =>
                Call("format-integer", I(n), S(picture), lang == null ? Empty : S(lang));
            Assert.Equal("0123|1,234,567|12,34,567|-5|1 000 000|٠٥", string.Join("|", F(123, "0000"), F(1234567, "#,##0"), F(1234567, "#,##,##0"), F(-5, "1"), F(1000000, "0 000"), F(5, "٠٠")));
            Assert.Equal("fifteen|XIV|ab|21st|2nd|Twenty-First", string.Join("|", F(15, "w"), F(14, "I"), F(28, "a"), F(21, "1;o"), F(2, "0;o"), F(21, "Ww;o", "en")));
            Assert.Equal("", Call("format-integer", Empty, S("1")));
            foreach (string bad in new[] { "", "#0#", "1;x", "0,,0", ",0", "0a", "0١" })
            {
                Assert.Equal("FODF1310", Error("format-integer", I(1), S(bad)));
            }
        }

        [Fact]
        public void FormatDateTimePictures()
        {
            AtomicValue date = V("2002-12-31", BuiltInAtomicType.DATE);
            AtomicValue time = V("14:05:09.5-05:00", BuiltInAtomicType.TIME);
            string D(string picture) => Call("format-date", date, S(picture));
            string T(string picture) => Call("format-time", time, S(picture));
            Assert.Equal("31/12/2002|Tuesday, 31st December 2002|Dec TUE|02 02|365 1 1 tuesday|[2002]", string.Join("|",
                D("[D01]/[M01]/[Y0001]"), D("[FNn], [D1o] [MNn] [Y]"), D("[MNn,*-3] [FN,*-3]"), D("[Y,2-2] [Y01]"), D("[d] [W] [w] [F]"), D("[[[Y]]]")));
            Assert.Equal("2:05 PM -05:00|14:05:09.500|GMT-05:00|R|-0500|-5|pm|", string.Join("|",
                T("[h]:[m01] [PN] [Z]"), T("[H01]:[m]:[s].[f001]"), T("[z]"), T("[ZZ]"), T("[Z0000]"), T("[Z0]"), T("[P]"), Call("format-time", V("10:00:00", BuiltInAtomicType.TIME), S("[Z]"))));
            Assert.Equal("2002-12-31T14:05:09Z", Call("format-dateTime", V("2002-12-31T14:05:09Z", BuiltInAtomicType.DATE_TIME), S("[Y]-[M01]-[D01]T[H01]:[m]:[s][Z01:01t]")));
            Assert.Equal("[Language: en]31|[Calendar: AD]31", Call("format-date", date, S("[D]"), S("xx-unknown"), Empty, Empty) + "|" + Call("format-date", date, S("[D]"), Empty, S("AH"), Empty));
            Assert.Equal("", Call("format-date", Empty, S("[D]")));
            Assert.Equal("FOFD1350", Error("format-date", date, S("[H]")));
            Assert.Equal("FOFD1350", Error("format-time", time, S("[Y]")));
            foreach (string bad in new[] { "[Q]", "[Y", "]", "[]", "[Y,0]", "[Y,3-2]" })
            {
                Assert.Equal("FOFD1340", Error("format-date", date, S(bad)));
            }
            Assert.Equal("FOFD1340", Error("format-date", date, S("[D]"), Empty, S("XX"), Empty));
        }

        [Fact]
        public void MathFunctions()
        {
            string M(string name, params Sequence[] args) => Eval(MathFunctionSet.getInstance(31), name, args).head()?.getStringValue() ?? "()";
            Assert.Equal("3.141592653589793|1024|1|1|-INF|100|0.7853981633974483|()", string.Join("|", M("pi"), M("pow", new DoubleValue(2), I(10)),
                M("pow", DoubleValue.NaN, I(0)), M("sqrt", new DoubleValue(1)), M("log", new DoubleValue(0)), M("exp10", new DoubleValue(2)),
                M("atan2", new DoubleValue(1), new DoubleValue(1)), M("sin", Empty)));
            Assert.Null(MathFunctionSet.getInstance(31).getFunctionDetails("e", 0));
            Assert.Equal("2.718281828459045", Eval(MathFunctionSet.getInstance(40), "e", new Sequence[0]).head().getStringValue());
        }

        [Fact]
        public void SequenceCardinalityFunctions()
        {
            Sequence abc = Seq(S("a"), S("b"), S("c"));
            Assert.Equal("a|b,c||a,b,c|a|a,b,c|3|2,3", string.Join("|", Call("head", abc), Call("tail", abc), Call("tail", Empty), Call("unordered", abc),
                Call("exactly-one", S("a")), Call("one-or-more", abc), Call("count", abc), Call("index-of", Seq(S("a"), S("B"), S("b")), S("b"),
                S("http://www.w3.org/2013/collation/UCA?strength=primary"))));
            Assert.Equal("", Call("zero-or-one", Empty));
            Assert.Equal("FORG0003", Error("zero-or-one", abc));
            Assert.Equal("FORG0004", Error("one-or-more", Empty));
            Assert.Equal("FORG0005", Error("exactly-one", Empty));
            Assert.Equal("FORG0005", Error("exactly-one", abc));
        }

        private const string NamespaceConstantCodepoint = "http://www.w3.org/2005/xpath-functions/collation/codepoint";
    }
}
