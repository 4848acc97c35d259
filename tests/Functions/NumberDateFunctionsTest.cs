using System.Linq;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Tests.Sxpath;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class NumberDateFunctionsTest
    {
        private static readonly Configuration Config = new Configuration();
        private static readonly NodeInfo Doc = XPathEvaluatorTest.Doc("<r><p v='2'/><p v='3.5'/><p v='x'/></r>");

        /// <summary>The string values of the result, space-separated, with the fn: and math: functions of a version and the document as context item.</summary>
        private static string Eval(string xpath, int mathVersion = 31)
        {
            // Only the XPath 3.1 fn: functions and the math: functions of the given version are
            // visible; the default library is replaced.
            XPathEvaluator xpe = new XPathEvaluator(Config);
            FunctionLibraryList libraries = new FunctionLibraryList();
            libraries.addFunctionLibrary(XPath31FunctionSet.getInstance());
            libraries.addFunctionLibrary(MathFunctionSet.getInstance(mathVersion));
            xpe.getStaticContext().setFunctionLibrary(libraries);
            XPathExpression exp = xpe.createExpression(xpath);
            return string.Join(" ", exp.evaluate(exp.createDynamicContext(Doc)).Select(i => i.getStringValue()));
        }

        /// <summary>
        /// Results are joined by "|", so an empty result shows as nothing between bars.
        /// </summary>
        private static string All(params string[] xpaths) => string.Join("|", xpaths.Select(x => Eval(x)));

        private static string Code(string xpath) => Assert.ThrowsAny<XPathException>(() => Eval(xpath)).getErrorCodeQName().getLocalPart();

        [Fact]
        public void NumericFunctionsKeepThePrimitiveType()
        {
            // abs of an xs:short returns an xs:integer. The untyped @v becomes the double 2, and
            // abs(()) adds nothing.
            Assert.Equal("true 3 -1 true 2", Eval("abs((-3 cast as xs:short)) instance of xs:integer, abs(-3), ceiling(-1.5), floor(2.5e0) instance of xs:double, abs(//p[1]/@v), abs(())"));
            Assert.Equal("12 NaN NaN 1 2 3.5 NaN", Eval("number('12'), number('x'), number(()), number(1 = 1), //p/@v/number()"));
            // round(2.5)=3, round-half-to-even(2.5)=2, and round(1.125, 2)=1.13 as a decimal.
            Assert.Equal("3 2 1.13 1,234.50", Eval("round(2.5), round-half-to-even(2.5), round(1.125, 2), format-number(1234.5, '#,##0.00')"));
            // The untyped 'x' fails the cast to double, which is FORG0001 rather than a type
            // error.
            Assert.Equal("FORG0001", Code("abs(//p[3]/@v)"));
            Assert.True(Config.getTypeHierarchy().isSubType(BuiltInAtomicType.SHORT, NumericType.getInstance()));
            Assert.False(Config.getTypeHierarchy().isSubType(NumericType.getInstance(), BuiltInAtomicType.DECIMAL));
        }

        [Fact]
        public void SumAndAvgPromoteAndCheckTypes()
        {
            // The untyped values 2 and 3.5 are summed as doubles to 5.5. sum(()) is 0, while a
            // supplied empty zero gives (), so count is 0.
            Assert.Equal("true 3.5 5.5 0 0 PT1H30M", Eval("sum((1, 2.5)) instance of xs:decimal, sum((1, 2.5)), sum(//p[position() < 3]/@v), sum(()), count(sum((), ())), "
                + "sum((('PT1H' cast as xs:dayTimeDuration), ('PT30M' cast as xs:dayTimeDuration)))"));
            // (P2Y + P0M) / 2 = P1Y.
            Assert.Equal("true 1.5 P1Y 0", Eval("avg((1, 2)) instance of xs:decimal, avg((1, 2)), avg((('P2Y' cast as xs:yearMonthDuration), ('P0M' cast as xs:yearMonthDuration))), count(avg(()))"));
            Assert.Equal("FORG0006", Code("sum((1, 'a'))"));
            Assert.Equal("FORG0006", Code("avg((('P1Y' cast as xs:yearMonthDuration), ('PT1H' cast as xs:dayTimeDuration)))"));
            // Only the two duration subtypes can be summed, not xs:duration itself.
            Assert.Equal("FORG0006", Code("sum(('P1D' cast as xs:duration))"));
            Assert.Equal("FORG0001", Code("sum(//@v)"));
        }

        [Fact]
        public void MinAndMaxPromoteCompareAndRejectMixedTypes()
        {
            // 3 and 2.5e0 are compared as doubles, and any NaN makes the result NaN. anyURI is
            // promoted to string only when mixed with a string.
            Assert.Equal("true 3 true NaN true true 3.5", Eval("max((3, 2.5e0)) instance of xs:double, max((3, 2.5e0)), min((1, 2.5)) instance of xs:decimal, max((3, ('NaN' cast as xs:double), 5)), "
                + "max((('b' cast as xs:anyURI), 'a')) instance of xs:string, min((('b' cast as xs:anyURI), ('a' cast as xs:anyURI))) instance of xs:anyURI, max(//p[position() < 3]/@v)"));
            // 23:00-02:00 is 01:00Z on 2002-01-01, later than 00:00Z, and the result keeps its own
            // timezone. Under codepoints, 'B' sorts before 'a'.
            Assert.Equal("2001-12-31T23:00:00-02:00 B 0", Eval("max((('2002-01-01T00:00:00Z' cast as xs:dateTime), ('2001-12-31T23:00:00-02:00' cast as xs:dateTime))), "
                + "min(('a', 'B'), 'http://www.w3.org/2005/xpath-functions/collation/codepoint'), count(min(()))"));
            Assert.Equal("FORG0006", Code("max((1, 'a'))"));
            // QNames have no ordering.
            Assert.Equal("FORG0006", Code("min(node-name(/r))"));
            Assert.Equal("FORG0006", Code("max((('P1Y' cast as xs:yearMonthDuration), ('P1D' cast as xs:dayTimeDuration)))"));
            Assert.Equal("FOCH0002", Code("max('a', 'http://example.com/no-such-collation')"));
        }

        [Fact]
        public void ComponentAccessorsAdjustmentAndCurrentDateTime()
        {
            // A date without a timezone has no timezone component, so count is 0.
            Assert.Equal("2002 3 7 10 9 5.5 -PT5H 7 10 0", Eval("let $dt := ('2002-03-07T10:09:05.5-05:00' cast as xs:dateTime) return (year-from-dateTime($dt), month-from-dateTime($dt), "
                + "day-from-dateTime($dt), hours-from-dateTime($dt), minutes-from-dateTime($dt), seconds-from-dateTime($dt), timezone-from-dateTime($dt)), "
                + "day-from-date(('2002-03-07' cast as xs:date)), hours-from-time(('10:09:05' cast as xs:time)), count(timezone-from-date(('2002-03-07' cast as xs:date)))"));
            // Every component of a negative duration is negative, including the fractional
            // seconds.
            Assert.Equal("-1 -2 -3 -10 -30 -1.5", Eval("years-from-duration(('-P1Y2M3DT10H30M1.5S' cast as xs:duration)), months-from-duration(('-P1Y2M' cast as xs:duration)), "
                + "days-from-duration(('-P3DT10H' cast as xs:duration)), hours-from-duration(('-PT10H30M' cast as xs:duration)), minutes-from-duration(('-PT10H30M' cast as xs:duration)), "
                + "seconds-from-duration(('-PT1.5S' cast as xs:duration))"));
            // 10:09:05.5-05:00 is 15:09:05.5Z, which is 20:39:05.5+05:30; () drops the zone and
            // keeps the local time. The date's midnight -05:00 is 19:00 on the 6th at -10:00. A
            // time with no zone simply takes the new one.
            Assert.Equal("2002-03-07T20:39:05.5+05:30 2002-03-07T10:09:05.5 2002-03-06-10:00 10:00:00+01:00", Eval(
                "adjust-dateTime-to-timezone(('2002-03-07T10:09:05.5-05:00' cast as xs:dateTime), ('PT5H30M' cast as xs:dayTimeDuration)), adjust-dateTime-to-timezone(('2002-03-07T10:09:05.5-05:00' cast as xs:dateTime), ()), "
                + "adjust-date-to-timezone(('2002-03-07-05:00' cast as xs:date), ('-PT10H' cast as xs:dayTimeDuration)), adjust-time-to-timezone(('10:00:00' cast as xs:time), ('PT1H' cast as xs:dayTimeDuration))"));
            // Offsets beyond ±14 hours, or not a whole number of minutes, are rejected.
            Assert.Equal("FODT0003", Code("adjust-time-to-timezone(('10:00:00' cast as xs:time), ('PT15H' cast as xs:dayTimeDuration))"));
            Assert.Equal("FODT0003", Code("adjust-time-to-timezone(('10:00:00' cast as xs:time), ('PT1H0.5S' cast as xs:dayTimeDuration))"));
            Assert.Equal("1999-12-31T12:00:00Z", Eval("dateTime(('1999-12-31' cast as xs:date), ('12:00:00Z' cast as xs:time))"));
            // Date and time with different timezones cannot be combined.
            Assert.Equal("FORG0008", Code("dateTime(('1999-12-31+01:00' cast as xs:date), ('12:00:00Z' cast as xs:time))"));
            // The current dateTime stays fixed for the whole evaluation, so repeated calls compare
            // equal.
            Assert.Equal("true true true true true", Eval("current-dateTime() instance of xs:dateTimeStamp, current-dateTime() eq current-dateTime(), "
                + "current-date() eq (current-dateTime() cast as xs:date), implicit-timezone() eq timezone-from-dateTime(current-dateTime()), "
                + "adjust-time-to-timezone(('10:00:00' cast as xs:time)) eq adjust-time-to-timezone(('10:00:00' cast as xs:time), implicit-timezone())"));
        }

        [Fact]
        public void FormatIntegerPictures()
        {
            // Irregular grouping separators are placed only where written, while '0 000' repeats
            // every three digits. Arabic-Indic digits set a minimum width of 2, and () gives "".
            Assert.Equal("0123|1,234,567|12,34,567|-5|1 000 000|٠٥|", All("format-integer(123, '0000')", "format-integer(1234567, '#,##0')",
                "format-integer(1234567, '#,##,##0')", "format-integer(-5, '1')", "format-integer(1000000, '0 000')", "format-integer(5, '٠٠')", "format-integer((), '1')"));
            // 28 in 'a' numbering is "ab", because 26 is z and 27 is aa.
            Assert.Equal("fifteen|XIV|ab|21st|2nd|Twenty-First", All("format-integer(15, 'w')", "format-integer(14, 'I')", "format-integer(28, 'a')",
                "format-integer(21, '1;o')", "format-integer(2, '0;o')", "format-integer(21, 'Ww;o', 'en')"));
            // Each picture is invalid: an empty picture, # after a mandatory digit, an unknown
            // modifier, two adjacent separators, a leading separator, a letter among digits, or
            // mixed digit families.
            foreach (string bad in new[] { "", "#0#", "1;x", "0,,0", ",0", "0a", "0١" })
            {
                Assert.Equal("FODF1310", Code("format-integer(1, '" + bad + "')"));
            }
        }

        [Fact]
        public void FormatDateTimePictures()
        {
            string date = "('2002-12-31' cast as xs:date)", time = "('14:05:09.5-05:00' cast as xs:time)";
            // ,*-3 caps the width at three characters. [Y,2-2] keeps two digits, and 2002-12-31 is
            // day 365 and in ISO week 1. [[ and ]] are literal brackets.
            Assert.Equal("31/12/2002|Tuesday, 31st December 2002|Dec TUE|02 02|365 1 1 tuesday|[2002]", All(
                "format-date(" + date + ", '[D01]/[M01]/[Y0001]')", "format-date(" + date + ", '[FNn], [D1o] [MNn] [Y]')", "format-date(" + date + ", '[MNn,*-3] [FN,*-3]')",
                "format-date(" + date + ", '[Y,2-2] [Y01]')", "format-date(" + date + ", '[d] [W] [w] [F]')", "format-date(" + date + ", '[[[Y]]]')"));
            // [ZZ] gives the military letter for -05:00. [Z] on a time with no timezone gives "".
            Assert.Equal("2:05 PM -05:00|14:05:09.500|GMT-05:00|R|-0500|-5|pm|", All("format-time(" + time + ", '[h]:[m01] [PN] [Z]')",
                "format-time(" + time + ", '[H01]:[m]:[s].[f001]')", "format-time(" + time + ", '[z]')", "format-time(" + time + ", '[ZZ]')",
                "format-time(" + time + ", '[Z0000]')", "format-time(" + time + ", '[Z0]')", "format-time(" + time + ", '[P]')", "format-time(('10:00:00' cast as xs:time), '[Z]')"));
            // t writes Z for a zero offset. An unsupported language or calendar falls back with a
            // bracketed prefix naming the one used.
            Assert.Equal("2002-12-31T14:05:09Z|[Language: en]31|[Calendar: AD]31|", All("format-dateTime(('2002-12-31T14:05:09Z' cast as xs:dateTime), '[Y]-[M01]-[D01]T[H01]:[m]:[s][Z01:01t]')",
                "format-date(" + date + ", '[D]', 'xx-unknown', (), ())", "format-date(" + date + ", '[D]', (), 'AH', ())", "format-date((), '[D]')"));
            // Hours are not available in a date, and a year is not available in a time.
            Assert.Equal("FOFD1350", Code("format-date(" + date + ", '[H]')"));
            Assert.Equal("FOFD1350", Code("format-time(" + time + ", '[Y]')"));
            foreach (string bad in new[] { "[Q]", "[Y", "]", "[]", "[Y,0]", "[Y,3-2]" })
            {
                Assert.Equal("FOFD1340", Code("format-date(" + date + ", '" + bad + "')"));
            }
            // An unknown calendar name is an error, unlike an unsupported known one.
            Assert.Equal("FOFD1340", Code("format-date(" + date + ", '[D]', (), 'XX', ())"));
        }

        [Fact]
        public void MathFunctions()
        {
            // pow(NaN, 0) is 1, log(0) is -INF, and an empty argument gives an empty result.
            Assert.Equal("3.141592653589793 1024 1 1 -INF 100 0.7853981633974483 0", Eval("math:pi(), math:pow(2, 10), math:pow(('NaN' cast as xs:double), 0), math:sqrt(1), "
                + "math:log(0), math:exp10(2), math:atan2(1, 1), count(math:sin(()))"));
            Assert.Equal("2.718281828459045", Eval("math:e()", 40));
            // math:e exists only in the version-40 function set, so at 31 it is a static error.
            Assert.Equal("XPST0017", Code("math:e()"));
        }

        [Fact]
        public void SequenceFunctions()
        {
            // At primary strength 'B' equals 'b', giving positions 2 and 3.
            Assert.Equal("a|b c|0|a b|a|a b|0|2 3", All("head(('a', 'b', 'c'))", "tail(('a', 'b', 'c'))", "count(tail(()))", "unordered(('a', 'b'))", "exactly-one('a')",
                "one-or-more(('a', 'b'))", "count(zero-or-one(()))", "index-of(('a', 'B', 'b'), 'b', 'http://www.w3.org/2013/collation/UCA?strength=primary')"));
            // 1 and 1.0 are equal, so distinct-values keeps one of them alongside 'a'.
            Assert.Equal("3 true false 2 3 1 9 2 1 3 3 2 1 1 a", Eval("count((1, 2, 3)), empty(()), exists(()), subsequence((1, 2, 3, 4), 2, 2), insert-before((1, 2), 2, 9), "
                + "remove((1, 2, 3), 2), reverse((1, 2, 3)), distinct-values((1, 1.0, 'a'))"));
            Assert.Equal("FORG0003", Code("zero-or-one((1, 2))"));
            Assert.Equal("FORG0004", Code("one-or-more(())"));
            Assert.Equal("FORG0005", Code("exactly-one(())"));
            Assert.Equal("FORG0005", Code("exactly-one((1, 2))"));
        }
    }
}
