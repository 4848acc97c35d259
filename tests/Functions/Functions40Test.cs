using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.functions.qt4;
using Saxon.Eej.functions.qt4.csv;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.jnode;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Tests.Functions
{
    public class Functions40Test
    {
        private static readonly Configuration Config = new Configuration();
        private static readonly XPathContext Context = new Controller(Config).newXPathContext();

        private static GroundedValue Seq(params object[] values) =>
            SequenceExtent.makeSequenceExtent(values.Select(v => v is Item i ? i : v is long l ? Int64Value.makeIntegerValue(l)
                : v is double d ? new DoubleValue(d) : v is bool b ? BooleanValue.get(b) : (Item)new StringValue((string)v)).ToList());

        private static Sequence Dec(string s) => BigDecimalValue.makeDecimalValue(s, true).asAtomic();

        private static FunctionItem Fn(int arity, CallableDelegate.Lambda body) =>
            new CallableFunction(body, new SpecificFunctionType(Enumerable.Repeat(SequenceType.ANY_SEQUENCE, arity).ToArray(), SequenceType.ANY_SEQUENCE));

        private static long Int(Sequence s) => ((IntegerValue)s.head()).longValue();

        private static Sequence Eval(SystemFunction f, params Sequence[] args)
        {
            f.setArity(args.Length);
            return f.call(Context, args);
        }

        private static string Call(SystemFunction f, params Sequence[] args) =>
            string.Join(",", Eval(f, args).materialize().asIterable().Select(i => i.getStringValue()));

        private static string Error(System.Action action) => Assert.ThrowsAny<XPathException>(action).getErrorCodeQName().getLocalPart();

        private static MapItem Map(params (string key, GroundedValue value)[] entries)
        {
            var b = new StringMapBuilder(40);
            foreach (var (key, value) in entries)
            {
                b.put(StringView.tidy(key), value);
            }
            return b.getCompletedMap();
        }

        [Fact]
        public void SlicesRepeatsAndSelectsSubsequences()
        {
            GroundedValue abcde = Seq("a", "b", "c", "d", "e");
            Assert.Equal("b,c,d", Call(new Slice(), abcde, Seq(2L), Seq(4L)));
            Assert.Equal("d,e", Call(new Slice(), abcde, Seq(-2L)));
            Assert.Equal("e,c,a", Call(new Slice(), abcde, Seq(-1L), Seq(1L), Seq(-2L)));
            Assert.Equal("a,c,e", Call(new Slice(), abcde, Seq(), Seq(), Seq(2L)));
            Assert.Equal("", Call(new Slice(), abcde, Seq(4L), Seq(2L), Seq(1L)));
            Assert.Equal("a,b,a,b,a,b", Call(new Replicate(), Seq("a", "b"), Seq(3L)));

            FunctionItem isC = Fn(1, (c, a) => BooleanValue.get(a[0].head().getStringValue() == "c"));
            FunctionItem beforeD = Fn(2, (c, a) => BooleanValue.get(a[0].head().getStringValue().CompareTo("d") < 0));
            Assert.Equal("a,b,c", Call(new TakeWhile(), abcde, Seq(beforeD)));
            Assert.Equal("c,d,e", Call(new SubsequenceWhere(), abcde, Seq(isC)));
            Assert.Equal("a,b,c", Call(new SubsequenceWhere(), abcde, Seq(Fn(0, (c, a) => BooleanValue.TRUE)), Seq(isC)));
            Assert.Equal("true", Call(new SomeFn(), abcde, Seq(isC)));
            Assert.Equal("false", Call(new SomeFn(), Seq(0L, "")));
            Assert.Equal("a,b,c,d", Call(new Trunk(), abcde));
            Assert.Equal("", Call(new Trunk(), Seq("a")));
            Assert.Equal("a,-,+,b", Call(new InsertSeparator(), Seq("a", "b"), Seq("-", "+")));
            Assert.Equal("16", Call(new DoUntilFn(), Seq(1L), Seq(Fn(1, (c, a) => Int64Value.makeIntegerValue(Int(a[0]) * 2))),
                Seq(Fn(1, (c, a) => BooleanValue.get(Int(a[0]) > 10)))));
        }

        [Fact]
        public void SortsStablyByKeysAndComparators()
        {
            GroundedValue words = Seq("pear", "Fig", "apple", "kiwi", "fig");
            FunctionItem byLength = Fn(2, (c, a) => Int64Value.makeIntegerValue(a[0].head().getStringValue().Length - a[1].head().getStringValue().Length));
            Assert.Equal("Fig,fig,pear,kiwi,apple", Call(new SortWith(), words, Seq(byLength)));
            FunctionItem length = Fn(1, (c, a) => Int64Value.makeIntegerValue(a[0].head().getStringValue().Length));
            MapItem descendingLength = Map(("key", length), ("order", new StringValue("descending")));
            MapItem caseBlind = Map(("collation", new StringValue("http://saxon.sf.net/collation?ignore-case=yes")));
            Assert.Equal("apple,pear,kiwi,Fig,fig", Call(new SortBy(), words, Seq(descendingLength)));
            Assert.Equal("apple,Fig,fig,kiwi,pear", Call(new SortBy(), words, Seq(caseBlind)));
            Assert.Equal("Fig,apple,fig,kiwi,pear", Call(new SortBy(), words, Seq()));
            Assert.Equal("XPTY0004", Error(() => Call(new SortBy(), Seq("a", 1L), Seq())));
        }

        [Fact]
        public void MatchesSubsequencesAndComparesValues()
        {
            FunctionItem sameText = Fn(2, (c, a) => BooleanValue.get(a[0].head().getStringValue() == a[1].head().getStringValue()));
            GroundedValue input = Seq(1L, 2L, 3L, 4L);
            Assert.Equal("true", Call(new SequenceMatching.ContainsSequence(), input, Seq("2", "3"), Seq(sameText)));
            Assert.Equal("false", Call(new SequenceMatching.ContainsSequence(), input, Seq("2", "4"), Seq(sameText)));
            Assert.Equal("true", Call(new SequenceMatching.StartsWithSequence(), input, Seq(), Seq(sameText)));
            Assert.Equal("false", Call(new SequenceMatching.StartsWithSequence(), input, Seq("2"), Seq(sameText)));
            Assert.Equal("true", Call(new SequenceMatching.EndsWithSequence(), input, Seq("3", "4"), Seq(sameText)));
            Assert.Equal("false", Call(new SequenceMatching.EndsWithSequence(), Seq(4L), Seq("3", "4"), Seq(sameText)));

            Assert.Equal("true", Call(new AllEqual(), Seq(1L, 1.0, Dec("1.0").head())));
            Assert.Equal("true", Call(new AllEqual(), Seq(double.NaN, double.NaN)));
            Assert.Equal("false", Call(new AllEqual(), Seq("1", 1L)));
            Assert.Equal("true", Call(new AtomicEqual(), Seq(1L), Seq(1.0)));
            Assert.Equal("false", Call(new AtomicEqual(), Seq("1"), Seq(1L)));
            Assert.Equal("true", Call(new AtomicEqual(), Seq(double.NaN), Seq(double.NaN)));
        }

        [Fact]
        public void MakesCharactersCollationsAndDecodedUris()
        {
            Assert.Equal("A", Call(new CharFn(), Seq(65L)));
            Assert.Equal("\u00A0\u00E9\n", Call(new CharFn(), Seq("nbsp")) + Call(new CharFn(), Seq("eacute")) + Call(new CharFn(), Seq("\\n")));
            Assert.Equal("FOCH0005", Error(() => Call(new CharFn(), Seq("no-such-name"))));
            Assert.Equal("FOCH0005", Error(() => Call(new CharFn(), Seq(0xD800L))));

            Assert.Equal("a b/\u00E9\uFFFDzx", Call(new DecodeFromURI(), Seq("a+b%2F%C3%A9%zx")));
            Assert.Equal("\uFFFD!", Call(new DecodeFromURI(), Seq("%FF%21")));

            Assert.Equal("http://www.w3.org/2013/collation/UCA?lang=de;numeric=yes",
                Call(new CollationFn(), Map(("lang", new StringValue("de")), ("numeric", BooleanValue.TRUE))));
            Assert.Equal("true", Call(new CollationAvailable(), Seq("http://www.w3.org/2005/xpath-functions/collation/codepoint")));
            Assert.Equal("false", Call(new CollationAvailable(), Seq("http://example.com/no-such-collation")));
        }

        [Fact]
        public void DividesDecimalsAndMakesDurations()
        {
            var qr = (MapItem)Eval(new DivideDecimals(), Dec("10"), Dec("3"), Seq(2L)).head();
            Assert.Equal("3.33 0.01", qr.get(new StringValue("quotient")).getStringValue() + " " + qr.get(new StringValue("remainder")).getStringValue());
            qr = (MapItem)Eval(new DivideDecimals(), Dec("-7"), Dec("2")).head();
            Assert.Equal("-3 -1", qr.get(new StringValue("quotient")).getStringValue() + " " + qr.get(new StringValue("remainder")).getStringValue());
            qr = (MapItem)Eval(new DivideDecimals(), Dec("1234"), Dec("1"), Seq(-2L)).head();
            Assert.Equal("1200 34", qr.get(new StringValue("quotient")).getStringValue() + " " + qr.get(new StringValue("remainder")).getStringValue());
            Assert.Equal("FOAR0001", Error(() => Eval(new DivideDecimals(), Dec("1"), Dec("0"))));

            Assert.Equal("PT1M30.5S", Call(new SecondsFn(), Dec("90.5")));
            Assert.Equal("-P1D", Call(new SecondsFn(), Dec("-86400")));
        }

        [Fact]
        public void SplitsAndBuildsDateTimes()
        {
            var dt = DateTimeValue.parseDateTime("2024-02-29T13:05:07.25-05:00");
            var parts = (MapItem)Eval(new PartsOfDateTimeFn(), dt).head();
            Assert.Equal("2024 2 29 13 5 7.25 -PT5H", string.Join(" ", DateTimeRecordFnFields.Select(f => parts.get(new StringValue(f)).getStringValue())));
            Assert.Equal("2024-02-29T13:05:07.25-05:00", Call(new BuildDateTimeFn(), parts));
            var gmd = (MapItem)Eval(new PartsOfDateTimeFn(), new GMonthDayValue(12, 25, CalendarValue.NO_TIMEZONE)).head();
            Assert.Equal(2, gmd.size());
            Assert.Equal("--12-25", Call(new BuildDateTimeFn(), gmd));

            Assert.Equal("2023-07", Call(new BuildDateTimeFn(), Eval(new DateTimeRecordFn(), Seq(2023L), Seq(7L))));
            Assert.Equal("09:30:00Z", Call(new BuildDateTimeFn(), Eval(new DateTimeRecordFn(), Seq(), Seq(), Seq(), Seq(9L), Seq(30L), Seq(), Seq(new DayTimeDurationValue(false, 0, 0)))));
            Assert.Equal("FORG0001", Error(() => Call(new BuildDateTimeFn(), Eval(new DateTimeRecordFn(), Seq(2023L), Seq(), Seq(1L)))));
            Assert.Equal("FORG0001", Error(() => Call(new BuildDateTimeFn(), Eval(new DateTimeRecordFn(), Seq(2023L), Seq(2L), Seq(30L)))));

            Assert.Equal("-PT5H", Call(new CivilTimezoneFn(), DateTimeValue.parseDateTime("2024-01-15T12:00:00Z"), Seq("America/New_York")));
            Assert.Equal("-PT4H", Call(new CivilTimezoneFn(), DateTimeValue.parseDateTime("2024-07-15T12:00:00"), Seq("America/New_York")));
            Assert.Equal("FODT0004", Error(() => Call(new CivilTimezoneFn(), DateTimeValue.parseDateTime("2024-07-15T12:00:00"), Seq("Nowhere/Atlantis"))));
        }

        private static readonly string[] DateTimeRecordFnFields = { "year", "month", "day", "hours", "minutes", "seconds", "timezone" };

        [Fact]
        public void NavigatesJsonTrees()
        {
            var array = SimpleArrayItem.of(new GroundedValue[] { new StringValue("x"), Seq(1L, 2L) });
            MapItem map = Map(("a", new StringValue("va")), ("b", array), ("c", BooleanValue.TRUE));
            var root = (RootJNode)Eval(new JTreeFn(), map).head();
            Assert.Same(root, Eval(new JTreeFn(), map).head());
            Assert.True(new RootJNodeType(SequenceType.one(MapType.ANY_MAP_TYPE)).matches(root));

            var children = root.getChildren();
            Assert.Equal("a,b,c", string.Join(",", children.Select(c => Call(new JKeyFn(), c))));
            Assert.Equal("2,", Call(new JNodePositionFn(), children[1]) + "," + Call(new JNodePositionFn(), root));
            var members = ((JNode)children[1]).getChildren();
            Assert.Equal("2:1,2", Call(new JKeyFn(), members[1]) + ":" + Call(new JValueFn(), members[1]));
            Assert.Equal("a,b,1,2,c", string.Join(",", SequenceTool.toGroundedValue(root.iterateDescendantAxis(null)).asIterable()
                .Select(n => ((JNode)n).getSelector().getStringValue())));
            Assert.Equal("2,c", string.Join(",", SequenceTool.toGroundedValue(members[0].iterateFollowingAxis(AnyJNodeType.getInstance())).asIterable()
                .Select(n => ((JNode)n).getSelector().getStringValue())));
            Assert.Equal("1,a", string.Join(",", SequenceTool.toGroundedValue(members[1].iteratePrecedingAxis(null)).asIterable()
                .Select(n => ((JNode)n).getSelector().getStringValue())));

            Assert.Equal(3, Eval(new Siblings_1(), children[2]).materialize().getLength());
            Assert.Same(root, Eval(new Siblings_1(), root));
            var ordered = Eval(new DistinctOrderedNodes(), Seq(members[1], children[2], root, members[1], children[0])).materialize();
            Assert.Equal(new Item[] { root, children[0], members[1], children[2] }, ordered.asIterable());
        }

        [Fact]
        public void ChoiceUnionAndEnumerationTypesMatchAndRelate()
        {
            var th = new TypeHierarchy(Config);
            var stringOrInt = LocalUnionType.of(BuiltInAtomicType.STRING, BuiltInAtomicType.POSITIVE_INTEGER);
            Assert.True(stringOrInt.matches(new StringValue("a")));
            Assert.False(stringOrInt.matches(new DoubleValue(1)));
            Assert.Equal(Affinity.SUBSUMED_BY, th.relationship(BuiltInAtomicType.NCNAME, stringOrInt));
            Assert.Equal(Affinity.OVERLAPS, th.relationship(BuiltInAtomicType.INTEGER, stringOrInt));
            Assert.Equal(Affinity.DISJOINT, th.relationship(BuiltInAtomicType.DOUBLE, stringOrInt));

            var modes = EnumerationUnionType.of("floor", "ceiling");
            Assert.True(modes.matches(new StringValue("floor")));
            Assert.False(modes.matches(new StringValue("round")));
            Assert.False(modes.matches(new UntypedAtomicValue(StringView.tidy("floor"))));
            Assert.Equal(Affinity.SUBSUMED_BY, th.relationship(modes, BuiltInAtomicType.STRING));
            Assert.Equal(Affinity.DISJOINT, th.relationship(modes, BuiltInAtomicType.INTEGER));
            Assert.Equal("enum(\"floor\", \"ceiling\")", modes.toExportString());

            Assert.Same(BuiltInAtomicType.INTEGER, Type.getCommonSuperType(BuiltInAtomicType.POSITIVE_INTEGER, BuiltInAtomicType.NEGATIVE_INTEGER));
            Assert.Same(BuiltInAtomicType.ANY_ATOMIC, Type.getCommonSuperType(BuiltInAtomicType.STRING, BuiltInAtomicType.DOUBLE));
            Assert.Same(AnyItemType.getInstance(), Type.getCommonSuperType(BuiltInAtomicType.STRING, MapType.ANY_MAP_TYPE));

            var mapOrString = ChoiceItemType.of(BuiltInAtomicType.STRING, MapType.ANY_MAP_TYPE);
            Assert.True(mapOrString.matches(Map()));
            Assert.False(mapOrString.matches(Int64Value.PLUS_ONE));
            Assert.Equal(Affinity.SUBSUMES, th.relationship(mapOrString, BuiltInAtomicType.STRING));
            Assert.Equal(Affinity.SAME_TYPE, th.relationship(mapOrString, ChoiceItemType.of(MapType.ANY_MAP_TYPE, BuiltInAtomicType.STRING)));
        }

        [Fact]
        public void DescribesSchemaTypes()
        {
            var rec = (MapItem)Eval(new AtomicTypeAnnotationFn(), Int64Value.makeDerived(5, BuiltInAtomicType.POSITIVE_INTEGER)).head();
            Assert.True(RecordType.SCHEMA_TYPE_RECORD.matches(rec));
            Assert.Equal("positiveInteger atomic", ((QNameValue)rec.get(new StringValue("name")).head()).getStructuredQName().getLocalPart()
                + " " + rec.get(new StringValue("variety")).getStringValue());
            var baseType = (MapItem)((FunctionItem)rec.get(new StringValue("base-type")).head()).call(Context, new Sequence[0]).head();
            Assert.Equal("nonNegativeInteger", ((QNameValue)baseType.get(new StringValue("name")).head()).getStructuredQName().getLocalPart());
            var primitive = (MapItem)((FunctionItem)rec.get(new StringValue("primitive-type")).head()).call(Context, new Sequence[0]).head();
            Assert.Equal("decimal", ((QNameValue)primitive.get(new StringValue("name")).head()).getStructuredQName().getLocalPart());
            var construct = (FunctionItem)rec.get(new StringValue("constructor")).head();
            Assert.Equal("12", construct.call(Context, new Sequence[] { new StringValue("12") }).head().getStringValue());
            Assert.Equal("FORG0001", Error(() => construct.call(Context, new Sequence[] { new StringValue("-1") })));
            var matches = (FunctionItem)rec.get(new StringValue("matches")).head();
            Assert.Equal("false", matches.call(Context, new Sequence[] { Int64Value.PLUS_ONE }).head().getStringValue());

            var anyType = (MapItem)Eval(new SchemaTypeFn(), new QNameValue("xs", NamespaceUri.SCHEMA, "anyType")).head();
            Assert.Equal("mixed", anyType.get(new StringValue("variety")).getStringValue());
            Assert.Null(((FunctionItem)anyType.get(new StringValue("base-type")).head()).call(Context, new Sequence[0]).head());
            Assert.Equal("", Call(new SchemaTypeFn(), new QNameValue("", NamespaceUri.NULL, "no-such-type")));
        }

        [Fact]
        public void ParsesCsv()
        {
            var options = new Dictionary<string, GroundedValue>
            {
                ["field-delimiter"] = new StringValue(","), ["row-delimiter"] = new StringValue("\n"),
                ["quote-character"] = new StringValue("\""), ["trim-whitespace"] = BooleanValue.FALSE,
                ["header"] = BooleanValue.TRUE, ["trim-rows"] = BooleanValue.TRUE
            };
            var record = new CsvRecordGenerator(options).fromRowSequence(
                CsvParser.parse(new StringValue("name,note\r\nBob,\"says \"\"hi\"\", twice\"\n\nAl\n"), options));
            Assert.Equal("name,note", string.Join(",", record.get(new StringValue("columns")).asIterable().Select(i => i.getStringValue())));
            Assert.Equal("[\"Bob\",\"says \\\"hi\\\", twice\"] [\"\",\"\"] [\"Al\",\"\"]",
                string.Join(" ", record.get(new StringValue("rows")).asIterable().Select(r => "[" + string.Join(",",
                    ((ArrayItem)r).members().Select(m => "\"" + m.getStringValue().Replace("\"", "\\\"") + "\"")) + "]")));
            var get = (FunctionItem)record.get(new StringValue("get")).head();
            Assert.Equal("Al", get.call(Context, new Sequence[] { Int64Value.makeIntegerValue(3), new StringValue("name") }).head().getStringValue());
            Assert.Equal("", get.call(Context, new Sequence[] { Int64Value.makeIntegerValue(9), Int64Value.PLUS_ONE }).head().getStringValue());
            Assert.Equal("FOCV0004", Error(() => get.call(Context, new Sequence[] { Int64Value.PLUS_ONE, new StringValue("age") })));
            Assert.Equal("FOCV0001", Error(() => CsvParser.parse(new StringValue("a,\"b\"c"), options)));
        }
    }
}
