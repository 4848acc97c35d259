using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.lib;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Impl.Helpers;
using Xunit;

namespace Saxon.Tests.Sort
{
    public class DotNetCollationFactoryTest
    {
        private static UnicodeString U(string s) => StringView.tidy(s);

        private static StringCollator Make(params string[] keyValues)
        {
            var props = new Properties();
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                props.setProperty(keyValues[i], keyValues[i + 1]);
            }
            return DotNetCollationFactory.makeCollation(null, "http://example.com/collation", props);
        }

        private static void Same(object a, object b) => Assert.True(a.Equals(b) && a.GetHashCode() == b.GetHashCode());

        private static void Differ(object a, object b) => Assert.False(a.Equals(b));

        [Fact]
        public void ComparingCollationKeepsItsOptionsAndMatchesByUtf16Position()
        {
            var c = new Saxon.Api.Support.ComparingCollation("http://example.com/c", System.Globalization.CultureInfo.GetCultureInfo("en").CompareInfo,
                System.Globalization.CompareOptions.IgnoreSymbols);
            Assert.True(c.isEqualToEmpty(U("!?")));
            Assert.Equal("|c|a\U0001F600b", c.substringAfter(U("ab\u00E9"), U("e\u0301")) + "|" + c.substringAfter(U("a\U0001F600bXc"), U("X"))
                + "|" + c.substringBefore(U("a\U0001F600bXc"), U("X")));
        }

        [Fact]
        public void CaseBlindCollationMatchesAndHashesCaseVariantsTogether()
        {
            var c = (SubstringMatcher)Make("lang", "en", "ignore-case", "yes");
            Assert.True(c.comparesEqual(U("abc"), U("ABC")));
            Assert.True(c.contains(U("xxABCxx"), U("abc")));
            Assert.Equal("xx", c.substringAfter(U("ABCxx"), U("abc")).ToString());
            Assert.Equal("|ab", c.substringAfter(U("ab\u00E9"), U("e\u0301")) + "|" + c.substringBefore(U("ab\u00E9"), U("e\u0301")));
            var keys = new HashSet<object> { c.getCollationKey(U("abc")) };
            Assert.Contains(c.getCollationKey(U("ABC")), keys);
        }

        [Fact]
        public void AlphanumericAndCaseOrderWrapTheCultureCollation()
        {
            var alpha = Make("lang", "en", "alphanumeric", "yes");
            Assert.True(alpha.compareStrings(U("A-9"), U("A-10")) < 0);
            Assert.True(alpha.comparesEqual(U("x007"), U("x7")));
            Same(alpha.getCollationKey(U("x007")), alpha.getCollationKey(U("x7")));
            var upper = Make("lang", "en", "case-order", "upper-first");
            Assert.True(upper.compareStrings(U("Ab"), U("ab")) < 0);
            Assert.True(upper.compareStrings(U("ab"), U("B")) < 0);
            var lower = Make("lang", "en", "case-order", "lower-first");
            Assert.True(lower.compareStrings(U("ab"), U("Ab")) < 0);
            Assert.Throws<XPathException>(() => Make("case-order", "sideways"));
        }

        [Fact]
        public void UcaUriGivesAnIcuCollatorWithCollationMatchKeys()
        {
            var c = DotNetCollationFactory.makeCollation(null, "http://www.w3.org/2013/collation/UCA?strength=primary", null);
            Assert.True(c.comparesEqual(U("resume"), U("Résumé")));
            Same(c.getCollationKey(U("resume")), c.getCollationKey(U("RÉSUMÉ")));
            Assert.True(c.compareStrings(U("apple"), U("Banana")) < 0);
        }
    }
}
