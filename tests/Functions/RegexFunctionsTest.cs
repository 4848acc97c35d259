using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Functions
{
    public class RegexFunctionsTest
    {
        [Fact]
        public void MatchesReplaceAndTokenizeFollowFlagsAndGroups()
        {
            Assert.Equal("true|true|false|false", X("matches('abracadabra', 'bra'), matches('abracadabra', '^a.*a$'), matches('abracadabra', '^bra'), matches((), 'x')"));
            // m lets ^ and $ match at line breaks, and i ignores case. q makes '.' a literal dot,
            // so 'abc' has no match.
            Assert.Equal("true|false", X("matches('A\nb', '^B$', 'mi'), matches('abc', '.', 'q')"));
            // 'A+?' is reluctant, so each A is replaced separately. With q, '$1' is inserted
            // literally.
            Assert.Equal("a*cada*|abbraccaddabbra|b|bbbb|carted|a$1b", X(
                "replace('abracadabra', 'bra', '*'), replace('abracadabra', 'a(.)', 'a$1$1'), replace('AAAA', 'A+', 'b'), replace('AAAA', 'A+?', 'b'), replace('darted', '^(.*?)d(.*)$', '$1c$2'), replace('a.b', '.', '$1', 'q')"));
            // One-argument tokenize drops leading and trailing whitespace. A trailing ',' yields
            // an empty last token.
            Assert.Equal("red|green|blue|1|15||24|50||true", X("tokenize(' red green\n blue '), tokenize('1,15,,24,50,', ','), tokenize('', ',') instance of empty-sequence()"));
            Assert.Equal("Some unparsed|HTML|text", X("tokenize('Some unparsed <br> HTML <BR> text', '\\s*<br>\\s*', 'i')"));
        }

        [Fact]
        public void RegexErrors()
        {
            Assert.Equal("FORX0002", Err("matches('abc', '(')"));
            Assert.Equal("FORX0001", Err("matches('abc', 'a', 'z')"));
            // A pattern that can match the empty string is FORX0003 in replace, tokenize and
            // analyze-string alike.
            Assert.Equal("FORX0003", Err("replace('abcd', '.*?', 'x')"));
            Assert.Equal("FORX0003", Err("tokenize('abba', '.?')"));
            Assert.Equal("FORX0003", Err("analyze-string('abba', 'x*')"));
            // A '$' not followed by a digit in the replacement is FORX0004.
            Assert.Equal("FORX0004", Err("replace('abc', 'b', '$')"));
        }

        [Fact]
        public void AnalyzeStringBuildsMatchAndGroupElements()
        {
            // Group elements print as [nr]; other elements print by local name. Each is followed
            // by its own text children.
            const string Render = "/descendant-or-self::*!((if (self::*:group) then '[' || @nr || ']' else local-name(.)) || ':' || string-join(text(), '+'))";
            // Group 3 is nested inside group 2, so it appears as its own element after group 2's
            // text.
            Assert.Equal("analyze-string-result:|non-match:ab |match:-|[1]:2008|[2]:-03|[3]:12|non-match:.",
                X("analyze-string('ab 2008-12-03.', '(\\d+)-((\\d+)-\\d+)')" + Render));
            Assert.Equal("true|http://www.w3.org/2005/xpath-functions|ab 2008-12-03.",
                X("let $r := analyze-string('ab 2008-12-03.', '\\d+') return (not($r/..), namespace-uri($r), string($r))"));
            Assert.Equal("true|A|a", X("not(analyze-string((), 'a')/*), analyze-string('Aa', 'a', 'i')/*!string()"));
        }
    }
}
