using System.Collections.Generic;
using System.Text;
using Saxon.Eej.ee.stream;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Regex
{
    public class ARegularExpressionTest
    {
        private const string Smiley = "\U0001F600";

        private static UnicodeString U(string s) => StringView.of(s);

        /// <summary>
        /// "XP31" allows anchors and flags. "XSD11" anchors the whole pattern and adds any warnings
        /// to the given list.
        /// </summary>
        private static RegularExpression XPath(string regex, string flags = "") => new ARegularExpression(U(regex), flags, "XP31", null, null);

        private static RegularExpression Xsd(string regex, IList<string> warnings = null) => new ARegularExpression(U(regex), "", "XSD11", warnings, null);

        private static string ErrorCode(System.Action action) =>
            Assert.Throws<XPathException>(action).getErrorCodeQName().getLocalPart();

        [Fact]
        public void TranslatesClassSubtractionNameEscapesCategoriesAndBlocks()
        {
            RegularExpression consonants = XPath("[a-z-[aeiou]]+");
            Assert.True(consonants.matches(U("bcd")));
            Assert.False(consonants.matches(U("bad")));
            // b-y minus c leaves b and d-y, so a-z minus that leaves a, c and z.
            Assert.True(XPath("[a-z-[b-y-[c]]]+").matches(U("acz")));
            // \i takes only name-start characters, so a leading digit fails.
            Assert.True(XPath("\\i\\c*").matches(U("_x1:y.-")));
            Assert.False(XPath("\\i\\c*").matches(U("1x")));
            Assert.True(XPath("\\p{Lu}\\P{Lu}\\p{IsBasicLatin}\\p{IsLatin-1Supplement}").matches(U("Ab1\u00E9")));
            Assert.True(XPath("[\\d-[5]]\\w\\W\\s").matches(U("4\u00E9! ")));
            Assert.False(XPath("[\\d-[5]]").matches(U("5")));
            // A hyphen first or last in a class is a literal.
            Assert.True(XPath("[-a][a-]").matches(U("-a")));
        }

        [Fact]
        public void CountsCharactersAboveFFFFAsOne()
        {
            // A surrogate pair counts as one character, so ^.$ matches it.
            Assert.True(XPath("^.$").containsMatch(U(Smiley)));
            Assert.True(XPath("[^a]").matches(U(Smiley)));
            Assert.True(XPath("[\U0001F600-\U0001F602]{2}").matches(U(Smiley + "\U0001F602")));
            Assert.False(XPath("[\U0001F600-\U0001F602]").matches(U("\U0001F603")));
            Assert.True(XPath("\U0001F600+").matches(U(Smiley + Smiley)));
            Assert.True(XPath("\\p{So}").matches(U(Smiley)));
            // x* matches empty only before and after the smiley, never between its halves.
            Assert.Equal("-" + Smiley + "-", XPath("x*").replace(U(Smiley), U("-")).ToString());
            Assert.True(XPath("\U00010400", "i").matches(U("\U00010428")));
        }

        [Fact]
        public void AnchorsOnlyInXPathAndMatchesWholeStringsInBoth()
        {
            // In XSD mode ^ and $ are ordinary characters.
            Assert.True(Xsd("^a$").matches(U("^a$")));
            Assert.False(Xsd("a").matches(U("ba")));
            Assert.True(Xsd("a").containsMatch(U("ba")));
            Assert.True(XPath("^a$").matches(U("a")));
            Assert.False(XPath("^a").containsMatch(U("ba")));
            // Without the m flag, $ does not match before a final newline.
            Assert.False(XPath("a$").containsMatch(U("a\n")));
            Assert.True(XPath("^b$", "m").containsMatch(U("a\nb\nc")));
            // XSD mode rejects reluctant quantifiers, back-references, non-capturing groups and
            // the \$ escape.
            Assert.Equal("FORX0002", ErrorCode(() => Xsd("a*?")));
            Assert.Equal("FORX0002", ErrorCode(() => Xsd("(a)\\1")));
            Assert.Equal("FORX0002", ErrorCode(() => Xsd("(?:a)")));
            Assert.Equal("FORX0002", ErrorCode(() => Xsd("\\$")));
        }

        [Fact]
        public void AppliesFlags()
        {
            Assert.False(XPath("a.b").matches(U("a\nb")));
            Assert.True(XPath("a.b", "s").matches(U("a\nb")));
            Assert.True(XPath("[A-C]+", "i").matches(U("aBc")));
            Assert.True(XPath("[^Q]", "i").matches(U("q")));
            // Case-blind matching carries through subtraction: B is kept and E stays excluded.
            Assert.True(XPath("[a-z-[aeiou]]", "i").matches(U("B")));
            Assert.False(XPath("[a-z-[aeiou]]", "i").matches(U("E")));
            Assert.True(XPath("\\p{Lu}", "i").matches(U("a")));
            // x removes whitespace outside classes only, so the class still matches a space.
            Assert.True(XPath("a b [ ]c", "x").matches(U("ab c")));
            // q takes the pattern literally yet still honours i, and $1 in the replacement stays
            // literal.
            RegularExpression quoted = XPath("a.(b)", "qi");
            Assert.True(quoted.matches(U("A.(B)")));
            Assert.False(quoted.matches(U("axb")));
            Assert.Equal("$1", quoted.replace(U("a.(b)"), U("$1")).ToString());
            Assert.True(XPath("a", "i;n").matches(U("A")));
            Assert.Equal("FORX0001", ErrorCode(() => XPath("a", "g")));
        }

        [Fact]
        public void RejectsInvalidExpressions()
        {
            foreach (string bad in new[] { "[a-z-[aeiou]x]", "[]", "(?i)a", "a{3,2}", "[\\d-z]", "[z-a]", "\\1(a)", "(a\\1)", "a**",
                                           "(a", "a)", "{1}", "\\p{Xx}", "\\p{IsNoSuchBlock}", "[a[b]]", "\\k" })
            {
                Assert.Equal("FORX0002", ErrorCode(() => XPath(bad)));
            }
            List<string> warnings = new List<string>();
            // In XSD mode an unknown block gives one warning and matches any character.
            Assert.True(Xsd("\\p{IsNoSuchBlock}", warnings).matches(U("z")));
            Assert.Single(warnings);
        }

        [Fact]
        public void ResolvesBackReferencesGreedilyAndAsEmptyWhenTheGroupDidNotMatch()
        {
            Assert.True(XPath("(a)\\1").matches(U("aa")));
            // With one group, \10 is \1 followed by 0; with ten groups it refers to group 10.
            Assert.True(XPath("(a)\\10").matches(U("aa0")));
            Assert.True(XPath("(a)(b)(c)(d)(e)(f)(g)(h)(i)(j)\\10").matches(U("abcdefghijj")));
            // A back-reference to a group that took no part matches the empty string.
            Assert.True(XPath("(a)?b\\1").matches(U("b")));
            Assert.True(XPath("(a)\\1", "i").matches(U("aA")));
        }

        [Fact]
        public void ReplacesWithGroupReferencesFollowingTheDollarDigitRules()
        {
            RegularExpression abc = XPath("(a)(b)(c)?");
            Assert.Equal("cba", XPath("(a)(b)(c)").replace(U("abc"), U("$3$2$1")).ToString());
            // With three groups, $10 reads as $1 followed by 0. $3 did not match and $5 does not
            // exist, so both give empty.
            Assert.Equal("a0|", abc.replace(U("ab"), U("$10$3$5|")).ToString());
            Assert.Equal("$\\", abc.replace(U("ab"), U("\\$\\\\")).ToString());
            // A trailing $ and the \n escape are not valid in a replacement.
            Assert.Equal("FORX0004", ErrorCode(() => abc.replace(U("x"), U("a$"))));
            Assert.Equal("FORX0004", ErrorCode(() => abc.replace(U("x"), U("\\n"))));
            Assert.Equal("<ab>x<ab>", abc.replaceWith(U("abxab"), (m, g) => U("<" + g[1] + g[2] + ">")).ToString());
            Assert.True(XPath("a?").matchesEmptyString());
            Assert.False(abc.matchesEmptyString());
        }

        /// <summary>
        /// Records each group start as {n and each group end as }.
        /// </summary>
        private sealed class Recorder : RegexMatchHandler
        {
            public readonly StringBuilder Events = new StringBuilder();
            public void characters(UnicodeString s) => Events.Append(s);
            public void onGroupStart(int groupNumber) => Events.Append('{').Append(groupNumber);
            public void onGroupEnd(int groupNumber) => Events.Append('}');
        }

        [Fact]
        public void AnalyzesIntoSegmentsWithNestedGroupsAndTokenizes()
        {
            // In the second match d* is empty and (c)? is absent. Group 3 is reported and group 2
            // is not, and getRegexGroup(2) returns the empty string.
            RegexIterator it = XPath("a(b(c)?)(d*)").analyze(U("xabdyab"));
            List<string> segments = new List<string>();
            Recorder recorder = new Recorder();
            for (var s = it.next(); s != null; s = it.next())
            {
                segments.Add((it.isMatching() ? "+" : "-") + s.getUnicodeStringValue());
                if (it.isMatching())
                {
                    it.processMatchingSubstring(recorder);
                    recorder.Events.Append('|');
                    Assert.Equal("", it.getRegexGroup(2).ToString());
                }
                else
                {
                    // Outside a match there are no groups, so even group 0 is null.
                    Assert.Null(it.getRegexGroup(0));
                }
            }
            Assert.Equal(new[] { "-x", "+abd", "-y", "+ab" }, segments);
            Assert.Equal("a{1b}{3d}|a{1b}{3}|", recorder.Events.ToString());

            RegexIterator again = XPath("(b)").analyze(U("ab"));
            again.next();
            again.next();
            // The copy keeps the current match state; its group count includes group 0.
            ManualRegexIterator snapshot = new ManualRegexIterator(again);
            Assert.True(snapshot.isMatching());
            Assert.Equal(2, snapshot.getNumberOfGroups());
            Assert.Equal("b", snapshot.getRegexGroup(1).ToString());

            List<string> tokens = new List<string>();
            // Leading, doubled and trailing separators give empty tokens, while empty input gives
            // none.
            AtomicIterator t = XPath(",").tokenize(U(",a,,b,"));
            for (var v = t.next(); v != null; v = t.next())
            {
                tokens.Add(v.getUnicodeStringValue().ToString());
            }
            Assert.Equal(new[] { "", "a", "", "b", "" }, tokens);
            Assert.Null(XPath(",").tokenize(U("")).next());
        }

        [Fact]
        public void NativeSyntaxUsesTheDotNetEngineWithXPathFlags()
        {
            // Native .NET syntax, with a named group and \k, still takes XPath flags; i lets A
            // match a.
            RegularExpression native = new JavaRegularExpression(U("(?<x>a)\\k<x>\\d{2}"), "i");
            Assert.True(native.matches(U("Aa12")));
            Assert.False(native.containsMatch(U("a12")));
            Assert.True(new JavaRegularExpression(U("a.c"), "q").matches(U("a.c")));
            Assert.Equal("FORX0001", ErrorCode(() => new JavaRegularExpression(U("a"), "z")));
            Assert.Equal("FORX0002", ErrorCode(() => new JavaRegularExpression(U("(a"), "")));
            RegexIterator it = new JavaRegularExpression(U("(a(b))(c)"), "").analyze(U("abc"));
            it.next();
            Recorder recorder = new Recorder();
            it.processMatchingSubstring(recorder);
            // Group events nest as the groups do.
            Assert.Equal("{1a{2b}}{3c}", recorder.Events.ToString());
        }
    }
}
