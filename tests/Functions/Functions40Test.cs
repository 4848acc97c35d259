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
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Xunit;

namespace Tests.Functions
{
    /// <summary>
    /// XPath 4.0 functions and types, tested through XPath text and by calling SystemFunction
    /// objects directly.
    /// </summary>
    public class Functions40Test
    {
        private static readonly Configuration Config = Saxon.Tests.Functions.Behind.Config;
        /// <summary>
        /// One shared context serves all direct calls.
        /// </summary>
        private static readonly XPathContext Context = new Controller(Config).newXPathContext();

        /// <summary>The string values of the result, comma-separated, of an expression evaluated at language level 4.0.</summary>
        private static string X(string xpath) => string.Join(",", Saxon.Tests.Functions.Behind.Items(xpath).Select(i => i.getStringValue()));

        private static string XError(string xpath) => Error(() => X(xpath));

        /// <summary>
        /// long, double, bool and string map to their XPath values and Items pass through. Any
        /// other type fails the cast to string.
        /// </summary>
        private static GroundedValue Seq(params object[] values) =>
            SequenceExtent.makeSequenceExtent(values.Select(v => v is Item i ? i : v is long l ? Int64Value.makeIntegerValue(l)
                : v is double d ? new DoubleValue(d) : v is bool b ? BooleanValue.get(b) : (Item)new StringValue((string)v)).ToList());

        private static Sequence Eval(SystemFunction f, params Sequence[] args)
        {
            // The arity is set to the argument count before the call, so the call behaves as that
            // arity's variant.
            f.setArity(args.Length);
            return f.call(Context, args);
        }

        private static string Call(SystemFunction f, params Sequence[] args) =>
            string.Join(",", Eval(f, args).materialize().asIterable().Select(i => i.getStringValue()));

        /// <summary>
        /// This returns only the local part of the error code, for example "FOCH0005".
        /// </summary>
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
            // Positions are 1-based and the end is inclusive.
            Assert.Equal("b,c,d", X("slice(('a','b','c','d','e'), 2, 4)"));
            // A negative start counts from the end, so -2 gives positions 4 and 5.
            Assert.Equal("d,e", X("slice(('a','b','c','d','e'), -2)"));
            // Going from -1 to 1 with step -2 walks backwards over positions 5, 3 and 1.
            Assert.Equal("e,c,a", X("slice(('a','b','c','d','e'), -1, 1, -2)"));
            Assert.Equal("a,c,e", X("slice(('a','b','c','d','e'), (), (), 2)"));
            // A start after the end with a positive step gives the empty sequence.
            Assert.Equal("", X("slice(('a','b','c','d','e'), 4, 2, 1)"));
            Assert.Equal("5,1,2,3", X("op('+')(2, 3), op(',')(1, (2, 3))"));
            Assert.Equal("XPTY0004", XError("op('nope')"));
            // The map key 2 binds the second parameter $b to 1, so the call gives 10 - 1 = 9.
            Assert.Equal("9", X("partial-apply(function($a, $b) { $a - $b }, map { 2 cast as xs:positiveInteger: 1 })(10)"));
            // All items tied for the highest value are returned, here both 5s.
            Assert.Equal("5,5", X("highest((3, 5, 1, 5))"));
            // Under ignore-case, 'b' and 'B' tie, and they keep their input order.
            Assert.Equal("b,B", X("lowest(('b', 'c', 'B'), 'http://saxon.sf.net/collation?ignore-case=yes')"));
            // The key is a boolean and true sorts above false, so 'apple' wins.
            Assert.Equal("apple", X("highest(('pear', 'apple', 'fig'), (), function($w) { $w = 'apple' })"));
            // Radix 16 parses 'ff' as 255, and whitespace around the digits is trimmed.
            Assert.Equal("255,-12", X("parse-integer('ff', 16), parse-integer(' -12 ')"));
            Assert.Equal("FORG0012", XError("parse-integer('12x')"));
            // concat accepts zero arguments, one argument, and sequence arguments.
            Assert.Equal("a1bc,,x", X("concat('a', 1, ('b', 'c')), concat(), concat('x')"));
            // 4.0 coercion: an integer relabeled to a derived or union type; a function of fewer parameters where allowed
            Assert.Equal("a,b,a,b,a,b,A", X("replicate(('a','b'), 3), char(65)"));
            // A negative count fails coercion to the parameter type, so the error is a type error.
            Assert.Equal("XPTY0004", XError("replicate('a', -1)"));
            Assert.Equal("a,b", X("take-while(('a','b','c'), function($x) { $x lt 'c' })"));
            // A new partition starts once the current one holds two items: (1,2), (3,4), (5).
            Assert.Equal("2,2,1", X("partition(1 to 5, function($a, $b, $p) { count($a) eq 2 }) ! array:size(.)"));

            Assert.Equal("a,b,c", X("take-while(('a','b','c','d','e'), function($x, $p) { $x lt 'd' })"));
            Assert.Equal("c,d,e", X("subsequence-where(('a','b','c','d','e'), function($x, $p) { $x eq 'c' })"));
            // The start predicate picks position 2. The end predicate stops at 'c', and 'c' is
            // included.
            Assert.Equal("b,c", X("subsequence-where(('a','b','c','d','e'), function($x, $p) { $p eq 2 }, function($x, $p) { $x eq 'c' })"));
            Assert.Equal("true", X("some((1, 2, 3), function($x, $p) { $x gt 2 })"));
            // Without a predicate the effective boolean value is used, and 0 and '' are both
            // false.
            Assert.Equal("false", X("some((0, ''))"));
            // trunk drops the last item, so a single item gives the empty sequence.
            Assert.Equal("a,b,c,d", X("trunk(('a','b','c','d','e'))"));
            Assert.Equal("", X("trunk('a')"));
            // The whole separator sequence is inserted between each pair of items.
            Assert.Equal("a,-,+,b", X("insert-separator(('a','b'), ('-','+'))"));
            // The action runs before the test: 1, 2, 4, 8, 16. 16 is the first value above 10.
            Assert.Equal("16", X("do-until(1, function($v, $i) { $v * 2 }, function($v, $i) { $v gt 10 })"));
            // $i counts iterations from 1, so the value becomes 1, 2, 3 and the test stops at 3.
            Assert.Equal("3", X("do-until(0, function($v, $i) { $i }, function($v, $i) { $i eq 3 })"));
        }

        [Fact]
        public void ForEachAndFilterGiveThePositionToAFunctionThatTakesIt()
        {
            // Positions start at 1, so the results are 5*1 = 5 and 6*2 = 12.
            Assert.Equal("5,12,6,7", X("for-each((5,6), function($x, $p) { $x * $p }), for-each((5,6), function($x) { $x + 1 })"));
            Assert.Equal("5,7,6", X("filter((5,6,7), function($x, $p) { $p ne 2 }), filter((5,6,7), function($x) { $x eq 6 })"));
        }

        [Fact]
        public void SortsStablyByKeysAndComparators()
        {
            const string words = "('pear', 'Fig', 'apple', 'kiwi', 'fig')";
            // The sort is by last digit and is stable: 15 comes before 5 because it comes first in
            // the input.
            Assert.Equal("12,3,15,5,9", X("sort-with((15, 3, 12, 5, 9), function($a, $b) { $a mod 10 - $b mod 10 })"));
            // Descending by last digit, 15 and 5 tie and keep their input order.
            Assert.Equal("9,15,5,3,12", X("sort-by((15, 3, 12, 5, 9), map { 'key': function($n as item()) as xs:anyAtomicType* { $n mod 10 }, 'order': 'descending' })"));
            Assert.Equal("apple,Fig,fig,kiwi,pear", X("sort-by(" + words + ", map { 'collation': 'http://saxon.sf.net/collation?ignore-case=yes' })"));
            // With no options, codepoint order puts upper case before lower case.
            Assert.Equal("Fig,apple,fig,kiwi,pear", X("sort-by(" + words + ", ())"));
            // A string key and an integer key cannot be compared, so XPTY0004.
            Assert.Equal("XPTY0004", XError("sort-by(('a', 1), ())"));
        }

        [Fact]
        public void MatchesSubsequencesAndComparesValues()
        {
            Assert.Equal("true", X("contains-subsequence((1, 2, 3, 4), (2, 3))"));
            // The subsequence must be contiguous, and 2 and 4 are not adjacent.
            Assert.Equal("false", X("contains-subsequence((1, 2, 3, 4), (2, 4))"));
            Assert.Equal("true", X("contains-subsequence((1, 2, 3, 4), ('2', '3'), function($a, $b) { string($a) eq $b })"));
            Assert.Equal("true", X("starts-with-subsequence((1, 2), ())"));
            Assert.Equal("false", X("starts-with-subsequence((1, 2), 2)"));
            // 3.0 equals 3 under value comparison.
            Assert.Equal("true", X("ends-with-subsequence((1, 2, 3), (2, 3.0))"));
            Assert.Equal("false", X("ends-with-subsequence(4, (3, 4))"));

            Assert.Equal("true", X("all-equal((1, 1.0, 1e0))"));
            // NaN counts as equal to NaN here, unlike with eq.
            Assert.Equal("true", X("all-equal(('NaN' cast as xs:double, 'NaN' cast as xs:double))"));
            // A string and a number are simply unequal, not an error.
            Assert.Equal("false", X("all-equal(('1', 1))"));
            Assert.Equal("true", X("all-equal(('a', 'A'), 'http://saxon.sf.net/collation?ignore-case=yes')"));
            Assert.Equal("true", X("atomic-equal(1, 1e0)"));
            Assert.Equal("false", X("atomic-equal('1', 1)"));
            Assert.Equal("true", X("atomic-equal('NaN' cast as xs:double, 'NaN' cast as xs:double)"));

            // Each value is reported once, in the order its repeat is met. 2.0 repeats 2, 1.0
            // repeats 1, and the string '1' equals neither.
            Assert.Equal("2,1,NaN", X("duplicate-values((1, 2, 2.0, '1', 2, xs:double('NaN'), 1.0, xs:double('NaN'), 1))"));
            // The items returned are the repeating occurrences, 'A' and 'B'.
            Assert.Equal("A,B", X("duplicate-values(('a', 'A', 'b', 'B', 'a'), 'http://saxon.sf.net/collation?lang=en;ignore-case=yes')"));
            // Codepoint comparison keeps 'a' and 'A' apart, while 1 and 1.0 are equal.
            Assert.Equal("true,false", X("all-different(('a', 'A', 1, '1')), all-different((1, 2, 1.0))"));
            Assert.Equal("FOCH0002", XError("all-different('a', 'http://example.com/no-such-collation')"));

            // deep-equal with an options map (4.0)
            Assert.Equal("true,false", X("deep-equal((1, 2), (2, 1), map { 'ordered': false() }), deep-equal((1, 2), (2, 1))"));
            // By default comments are ignored and 'strip' drops the space. With comments on, the
            // missing comment makes the nodes differ.
            Assert.Equal("true,false", X("for $d in parse-xml('<a><b/> <!--c--></a>') return (deep-equal($d, parse-xml('<a><b/></a>'), map { 'whitespace': 'strip' }), "
                + "deep-equal($d, parse-xml('<a><b/> </a>'), map { 'comments': true() }))"));
            // The callback returns () for non-strings, so the default comparison is used for them.
            Assert.Equal("true", X("deep-equal((1, 'A'), (1, 'a'), map { 'items-equal': function($x, $y) { if ($x instance of xs:string) then lower-case($x) eq lower-case($y) else () } })"));
            // Only references to the same function are equal. An inline function with the same
            // behaviour is not.
            Assert.Equal("true,false", X("deep-equal(abs#1, abs#1), deep-equal(abs#1, function($x) { abs($x) })"));
        }

        [Fact]
        public void MakesCharactersCollationsAndDecodedUris()
        {
            // The C# text '\\n' gives the XPath escape \n, which yields a newline.
            Assert.Equal("\u00A0,\u00E9,\n", X("char('nbsp'), char('eacute'), char('\\n')"));
            Assert.Equal("FOCH0005", XError("char('no-such-name')"));
            Assert.Equal("A", X("char(xs:positiveInteger(65))"));
            // A positiveInteger is accepted as a code point, and an unusable one fails like an
            // unknown name.
            Assert.Equal("FOCH0005", XError("char(xs:positiveInteger(55296))"));

            // '+' becomes a space and %2F is decoded. A malformed escape gives U+FFFD, and the
            // text after the '%' is kept.
            Assert.Equal("a b/\u00E9\uFFFDzx", X("decode-from-uri('a+b%2F%C3%A9%zx')"));
            Assert.Equal("\uFFFD!", X("decode-from-uri('%FF%21')"));

            // The empty first segment gives the leading '/'. A repeated query key is written once
            // per value, and '#' in the fragment is escaped.
            Assert.Equal("http://example.com:8080/a%20b/c?q=x%20y&q=z#f%23g", X("build-uri(map { 'scheme': 'http', 'host': 'example.com', "
                + "'port': 8080, 'path-segments': ('', 'a b', 'c'), 'query-parameters': map { 'q': ('x y', 'z') }, 'fragment': 'f#g' })"));
            // The port is given as a string, and omit-default-ports drops 443 for https.
            Assert.Equal("https://u@h", X("build-uri(map { 'scheme': 'https', 'userinfo': 'u', 'host': 'h', 'port': '443' }, map { 'omit-default-ports': 1 eq 1 })"));
            // The path stays encoded, but the segments are decoded. The empty first segment shows
            // as an empty field.
            Assert.Equal("https,u,ex.com,8080,/a%20b/c,,a b,c,2,f,C:/a b/c.txt", X("parse-uri('https://u@ex.com:8080/a%20b/c?x=1&y=2#f') ! (?scheme, ?userinfo, ?host, ?port, ?path, " +
                "?path-segments, ?query-parameters?y, ?fragment), parse-uri('file:///C:/a%20b/c.txt')?filepath"));
            // A non-integer port does not match the record type.
            Assert.Equal("true,false", X("parse-uri('http://a/b') instance of fn:uri-structure-record, map{'port': 1.5} instance of fn:uri-structure-record"));
            // mailto gets no '//' authority, while file gets an empty one.
            Assert.Equal("mailto:a@b.org,file:///C:/x?a=1", X("build-uri(map { 'scheme': 'mailto', 'path': 'a@b.org' }), build-uri(map { 'scheme': 'file', 'path': '/C:/x', 'query': 'a=1' })"));

            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(file, new byte[] { 1, 2, 255 });
            // The result is base64Binary, so its string value is base64 text.
            Assert.Equal("AQL/", X("unparsed-binary('" + new System.Uri(file) + "')"));
            Assert.Equal("FOUT1170", XError("unparsed-binary('file:///no/such/file.bin')"));

            // The boolean true is written as 'yes' in the collation URI.
            Assert.Equal("http://www.w3.org/2013/collation/UCA?lang=de;numeric=yes", X("collation(map { 'lang': 'de', 'numeric': 1 eq 1 })"));
            Assert.Equal("true", X("collation-available('http://www.w3.org/2005/xpath-functions/collation/codepoint')"));
            Assert.Equal("false", X("collation-available('http://example.com/no-such-collation')"));
        }

        [Fact]
        public void DividesDecimalsAndMakesDurations()
        {
            // 10 - 3 * 3.33 leaves a remainder of 0.01.
            Assert.Equal("3.33,0.01", X("divide-decimals(10, 3, 2) ! (?quotient, ?remainder)"));
            // With precision 0 the quotient truncates to -3, and -7 - 2 * -3 = -1.
            Assert.Equal("-3,-1", X("divide-decimals(-7, 2) ! (?quotient, ?remainder)"));
            // Precision -2 works in hundreds: 1200 with a remainder of 34.
            Assert.Equal("1200,34", X("divide-decimals(1234, 1, -2) ! (?quotient, ?remainder)"));
            Assert.Equal("FOAR0001", XError("divide-decimals(1, 0)"));

            // Seconds are normalized into minutes and seconds: 90.5 becomes PT1M30.5S.
            Assert.Equal("PT1M30.5S", X("seconds(90.5)"));
            Assert.Equal("-P1D", X("seconds(-86400)"));
        }

        [Fact]
        public void SplitsAndBuildsDateTimes()
        {
            const string dt = "('2024-02-29T13:05:07.25-05:00' cast as xs:dateTime)";
            // The timezone comes back as a duration, and the seconds keep their fraction.
            Assert.Equal("2024,2,29,13,5,7.25,-PT5H", X("parts-of-dateTime(" + dt + ") ! (?year, ?month, ?day, ?hours, ?minutes, ?seconds, ?timezone)"));
            Assert.Equal("2024-02-29T13:05:07.25-05:00", X("build-dateTime(parts-of-dateTime(" + dt + "))"));
            // The absent year and hours drop out of the list. Rebuilding from the parts gives the
            // gMonthDay back.
            Assert.Equal("12,25,--12-25", X("parts-of-dateTime('--12-25' cast as xs:gMonthDay) ! (?year, ?month, ?day, ?hours, build-dateTime(.))"));
            // A year and a month alone build a gYearMonth.
            Assert.Equal("2023-07", X("build-dateTime(dateTime-record(2023, 7))"));
            // Hours and minutes with a zero timezone build an xs:time with Z.
            Assert.Equal("09:30:00Z", X("build-dateTime(dateTime-record((), (), (), 9, 30, (), 'PT0S' cast as xs:dayTimeDuration))"));
            // A year and a day with no month fit no type, so FORG0001.
            Assert.Equal("FORG0001", XError("build-dateTime(dateTime-record(2023, (), 1))"));
            Assert.Equal("FORG0001", XError("build-dateTime(dateTime-record(2023, 2, 30))"));

            // The offset depends on the date, so the same zone gives -5h in January and -4h in
            // July.
            Assert.Equal("-PT5H", X("civil-timezone('2024-01-15T12:00:00Z' cast as xs:dateTime, 'America/New_York')"));
            Assert.Equal("-PT4H", X("civil-timezone('2024-07-15T12:00:00' cast as xs:dateTime, 'America/New_York')"));
            Assert.Equal("FODT0004", XError("civil-timezone('2024-07-15T12:00:00' cast as xs:dateTime, 'Nowhere/Atlantis')"));
        }

        [Fact]
        public void NavigatesJsonTrees()
        {
            var array = SimpleArrayItem.of(new GroundedValue[] { new StringValue("x"), Seq(1L, 2L) });
            MapItem map = Map(("a", new StringValue("va")), ("b", array), ("c", BooleanValue.TRUE));
            var root = (RootJNode)Eval(new JTreeFn(), map).head();
            // Two calls on the same map return the same root node, so node identity holds across
            // calls.
            Assert.Same(root, Eval(new JTreeFn(), map).head());
            Assert.True(new RootJNodeType(SequenceType.one(MapType.ANY_MAP_TYPE)).matches(root));

            var children = root.getChildren();
            Assert.Equal("a,b,c", string.Join(",", children.Select(c => Call(new JKeyFn(), c))));
            // The second map entry has position 2. The root has none, which shows as an empty
            // string.
            Assert.Equal("2,", Call(new JNodePositionFn(), children[1]) + "," + Call(new JNodePositionFn(), root));
            var members = ((JNode)children[1]).getChildren();
            // Array members are keyed by their 1-based index. Member 2 holds the sequence 1, 2.
            Assert.Equal("2:1,2", Call(new JKeyFn(), members[1]) + ":" + Call(new JValueFn(), members[1]));
            // The descendants come in document order, with array members identified by their
            // index.
            Assert.Equal("a,b,1,2,c", string.Join(",", SequenceTool.toGroundedValue(root.iterateDescendantAxis(null)).asIterable()
                .Select(n => ((JNode)n).getSelector().getStringValue())));
            // The following axis goes from member 1 to member 2 and then to c. The ancestor b is
            // left out.
            Assert.Equal("2,c", string.Join(",", SequenceTool.toGroundedValue(members[0].iterateFollowingAxis(AnyJNodeType.getInstance())).asIterable()
                .Select(n => ((JNode)n).getSelector().getStringValue())));
            Assert.Equal("1,a", string.Join(",", SequenceTool.toGroundedValue(members[1].iteratePrecedingAxis(null)).asIterable()
                .Select(n => ((JNode)n).getSelector().getStringValue())));

            // siblings includes the node itself, so all three map entries are returned.
            Assert.Equal(3, Eval(new Siblings_1(), children[2]).materialize().getLength());
            Assert.Same(root, Eval(new Siblings_1(), root));
            // Duplicates are removed and the rest come back in document order.
            var ordered = Eval(new DistinctOrderedNodes(), Seq(members[1], children[2], root, members[1], children[0])).materialize();
            Assert.Equal(new Item[] { root, children[0], members[1], children[2] }, ordered.asIterable());
        }

        [Fact]
        public void HashesAndParsesCsvAndHtml()
        {
            // Algorithm names are matched regardless of case and surrounding spaces.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72,A9993E364706816ABA3E25717850C26C9CD0D89D," +
                "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD,6437B3AC38465133FFB63B75273A8DB548C558465D79DB03FD359C6CD5BD9D85,352441C2",
                X("hash('abc'), hash('abc', 'sha-1'), hash('abc', 'SHA-256'), hash(xs:hexBinary('616263'), 'blake3'), hash('abc', ' crc-32 ')"));
            Assert.Equal("FOHA0001", XError("hash('abc', 'no-such-digest')"));

            // CRLF and LF both end a row. A doubled quote stands for one quote inside a quoted
            // field, and the blank line becomes an empty row.
            const string csv = "'name,note\r\nBob,\"says \"\"hi\"\"\"\n\nAl\n'";
            Assert.Equal("name|note,Bob|says \"hi\",,Al", X("csv-to-arrays(" + csv + ") ! string-join(?*, '|')"));
            // With '|' as the delimiter, 'a;b' stays one field.
            Assert.Equal("a;b", X("csv-to-arrays('a;b', map { 'field-delimiter': '|' }) ! ?*"));
            // The delimiter and the quote character must differ.
            Assert.Equal("FOCV0003", XError("csv-to-arrays('a', map { 'field-delimiter': ',', 'quote-character': ',' })"));
            // A quoted field that is never closed gives FOCV0001.
            Assert.Equal("FOCV0001", XError("csv-to-arrays('\"a')"));
            // The header gives the column names. get takes a name or a 1-based number, and 'note'
            // is column 2.
            Assert.Equal("name,note,says \"hi\",says \"hi\",2", X("parse-csv(" + csv + ", map { 'header': 1 eq 1 }) ! (?columns, ?get(1, 'note'), ?get(1, 2), ?column-index?note)"));
            Assert.Equal("Bob,says \"hi\",,Al", X("csv-to-xml(" + csv + ", map { 'header': 1 eq 1, 'trim-rows': 1 eq 1 })/*:csv/*:rows/*:row/*:field[@column = 'name' or . = 'says \"hi\"']"));
            // An unknown column name passed to get gives FOCV0004.
            Assert.Equal("FOCV0004", XError("parse-csv('a', map { 'header': 1 eq 1 })?get(1, 'age')"));
            Assert.Equal("name,note", X("csv-to-xml(" + csv + ", map { 'header': 1 eq 1 })/*:csv/*:columns/*:column"));

            string file = System.IO.Path.GetTempFileName();
            // The markup is loose HTML: an unquoted attribute, an unclosed p, and svg content.
            System.IO.File.WriteAllText(file, "<title>T</title><p class=a>Hi<svg><circle r=1></svg>");
            // The HTML parser puts svg content in the SVG namespace.
            Assert.Equal("T,a,http://www.w3.org/2000/svg", X("html-doc('" + new System.Uri(file) + "') ! (//*:title, //*:p/@class, namespace-uri(//*:circle))"));
            // string(p) joins the text of its descendants, and a binary argument is accepted as
            // well as a string.
            Assert.Equal("a,Hi there,http://www.w3.org/1999/xhtml,x", X("parse-html('<p class=a>Hi <b>there</b>') ! (//*:p/@class, string(//*:p), namespace-uri(*)), " +
                "string(parse-html(xs:hexBinary('3C703E783C2F703E'))//*:p)"));
            // xlink:href gets the xlink namespace, and the serializer makes up the prefix ns.
            Assert.Contains("xmlns:ns=\"http://www.w3.org/1999/xlink\" ns:href=\"u\"", X("serialize(parse-html('<svg><a xlink:href=u />')//*:a)"));
            // With fail-on-error, a mismatched end tag is an error instead of being repaired.
            Assert.Equal("FODC0011", XError("parse-html('<p>x</q>', map{'fail-on-error': true()})"));
        }

        [Fact]
        public void XsdValidatorValidatesAgainstTheImportedSchema()
        {
            Assert.Contains("fn:xsd-validator requires", Assert.ThrowsAny<XPathException>(() => X("xsd-validator()")).Message);
            // behind the check: the validator function that the licensed configuration gives
            var env = new Saxon.Hej.sxpath.IndependentContext(Config);
            // The schema is imported for the empty namespace, so use-imported-schema has a schema
            // to use.
            env.getPackageData().setImportedSchema("", Saxon.Tests.Functions.Behind.SmallSchema);
            SystemFunction f = Config.getXsdValidatorFunction(Saxon.Eej.functions.registry.XPath40FunctionSet.getInstance().getFunctionDetails("xsd-validator", 1), 1);
            // The retained static context is what carries the imported schema to the validator.
            f.setRetainedStaticContext(new RetainedStaticContext(env));
            var validate = (FunctionItem)Eval(f, Map(("use-imported-schema", BooleanValue.TRUE))).head();
            string Validate(string xml)
            {
                // The element is validated, not its document node.
                var r = (MapItem)validate.call(Context, new Sequence[] { Saxon.Tests.Functions.Behind.Items("parse-xml('" + xml + "')/*")[0] }).head();
                return r.get(new StringValue("is-valid")).getStringValue() + " " + r.get(new StringValue("error-details")).getLength() + " " +
                    ((NodeInfo)r.get(new StringValue("typed-node"))?.head())?.getSchemaType().getName();
            }
            // An invalid value of a declared element still yields a node typed small. An
            // undeclared element yields none, so its type name is empty.
            Assert.Equal("true 0 small|false 1 small|false 1 ", Validate("<n>5</n>") + "|" + Validate("<n>50</n>") + "|" + Validate("<m/>"));
        }

        [Fact]
        public void NavigatesXmlNodes()
        {
            const string doc = "parse-xml('<a xmlns:p=\"urn:p\" i=\"0\"><b i=\"1\"><c i=\"2\"/></b><d i=\"3\"/><e i=\"4\"/></a>')";
            // The start element a (i=0) is not part of the result.
            Assert.Equal("1,2,3,4", X("transitive-closure(" + doc + "/*, function($n) { $n/* }) ! data(@i)"));
            // siblings of d covers b, d and e. An attribute's only sibling is itself.
            Assert.Equal("1,3,4,0", X("let $d := " + doc + " return (siblings($d//d) ! data(@i), siblings($d/*/@i))"));
            Assert.Equal("0,1,3", X("let $d := " + doc + " return distinct-ordered-nodes(($d//d, $d//b, $d/*, $d//d)) ! data(@i)"));
            Assert.Equal("urn:p,http://www.w3.org/XML/1998/namespace", X("in-scope-namespaces(" + doc + "/*) ! (?p, ?xml)"));
        }

        [Fact]
        public void ChoiceUnionAndEnumerationTypesMatchAndRelate()
        {
            var th = new TypeHierarchy(Config);
            var stringOrInt = LocalUnionType.of(BuiltInAtomicType.STRING, BuiltInAtomicType.POSITIVE_INTEGER);
            Assert.True(stringOrInt.matches(new StringValue("a")));
            // A double does not match, even though positiveInteger is a member type.
            Assert.False(stringOrInt.matches(new DoubleValue(1)));
            Assert.Equal(Affinity.SUBSUMED_BY, th.relationship(BuiltInAtomicType.NCNAME, stringOrInt));
            // Integer overlaps the union through its positive values, but is not contained in it.
            Assert.Equal(Affinity.OVERLAPS, th.relationship(BuiltInAtomicType.INTEGER, stringOrInt));
            Assert.Equal(Affinity.DISJOINT, th.relationship(BuiltInAtomicType.DOUBLE, stringOrInt));

            var modes = EnumerationUnionType.of("floor", "ceiling");
            Assert.True(modes.matches(new StringValue("floor")));
            Assert.False(modes.matches(new StringValue("round")));
            // untypedAtomic does not match an enumeration, even with the same text.
            Assert.False(modes.matches(new UntypedAtomicValue(StringView.tidy("floor"))));
            Assert.Equal(Affinity.SUBSUMED_BY, th.relationship(modes, BuiltInAtomicType.STRING));
            Assert.Equal(Affinity.DISJOINT, th.relationship(modes, BuiltInAtomicType.INTEGER));
            Assert.Equal("enum(\"floor\", \"ceiling\")", modes.toExportString());

            Assert.Same(BuiltInAtomicType.INTEGER, Type.getCommonSuperType(BuiltInAtomicType.POSITIVE_INTEGER, BuiltInAtomicType.NEGATIVE_INTEGER));
            Assert.Same(BuiltInAtomicType.ANY_ATOMIC, Type.getCommonSuperType(BuiltInAtomicType.STRING, BuiltInAtomicType.DOUBLE));
            // An atomic type and a map type share only item().
            Assert.Same(AnyItemType.getInstance(), Type.getCommonSuperType(BuiltInAtomicType.STRING, MapType.ANY_MAP_TYPE));

            var mapOrString = ChoiceItemType.of(BuiltInAtomicType.STRING, MapType.ANY_MAP_TYPE);
            Assert.True(mapOrString.matches(Map()));
            Assert.False(mapOrString.matches(Int64Value.PLUS_ONE));
            Assert.Equal(Affinity.SUBSUMES, th.relationship(mapOrString, BuiltInAtomicType.STRING));
            // The order of the alternatives in a choice does not affect the type.
            Assert.Equal(Affinity.SAME_TYPE, th.relationship(mapOrString, ChoiceItemType.of(MapType.ANY_MAP_TYPE, BuiltInAtomicType.STRING)));
        }

        [Fact]
        public void DescribesSchemaTypes()
        {
            Assert.Equal("xs:positiveInteger,atomic,xs:nonNegativeInteger,xs:decimal,12,false",
                X("atomic-type-annotation(xs:positiveInteger(5)) ! (?name, ?variety, ?base-type()?name, ?primitive-type()?name, ?constructor('12'), ?matches(1))"));
            // The constructor applies the type's facets, so -1 fails.
            Assert.Equal("FORG0001", XError("atomic-type-annotation(xs:positiveInteger(5))?constructor('-1')"));
            Assert.Equal("mixed,true", X("schema-type(xs:QName('xs:anyType')) ! (?variety, empty(?base-type()))"));
            // An unknown type name gives the empty sequence, not an error.
            Assert.Equal("", X("schema-type(xs:QName('xs:no-such-type'))"));
            Assert.Equal("xs:untyped,false", X("node-type-annotation(parse-xml('<a/>')/*) ! (?name, ?is-simple)"));
        }
    }
}
