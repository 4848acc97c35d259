using System.Text;
using Saxon.Hej.om;
using Xunit;
using static Saxon.Tests.Functions.FnCalls;

namespace Saxon.Tests.Functions
{
    public class RegexFunctionsTest
    {
        [Fact]
        public void MatchesReplaceAndTokenizeFollowFlagsAndGroups()
        {
            Assert.Equal("true|true|false|false", string.Join("|", Fn("matches", "abracadabra", "bra"), Fn("matches", "abracadabra", "^a.*a$"), Fn("matches", "abracadabra", "^bra"), Fn("matches", null, "x")));
            Assert.Equal("true", Fn("matches", "A\nb", "^B$", "mi"));
            Assert.Equal("false", Fn("matches", "abc", ".", "q"));
            Assert.Equal("a*cada*", Fn("replace", "abracadabra", "bra", "*"));
            Assert.Equal("abbraccaddabbra", Fn("replace", "abracadabra", "a(.)", "a$1$1"));
            Assert.Equal("b|bbbb", Fn("replace", "AAAA", "A+", "b") + "|" + Fn("replace", "AAAA", "A+?", "b"));
            Assert.Equal("carted", Fn("replace", "darted", "^(.*?)d(.*)$", "$1c$2"));
            Assert.Equal("a$1b", Fn("replace", "a.b", ".", "$1", "q"));
            Assert.Equal("red|green|blue", Fn("tokenize", " red green\n blue "));
            Assert.Equal("1|15||24|50|", Fn("tokenize", "1,15,,24,50,", ","));
            Assert.Equal("()", Fn("tokenize", "", ","));
            Assert.Equal("Some unparsed|HTML|text", Fn("tokenize", "Some unparsed <br> HTML <BR> text", "\\s*<br>\\s*", "i"));
        }

        [Fact]
        public void RegexErrors()
        {
            Assert.Equal("FORX0002", Error("matches", "abc", "("));
            Assert.Equal("FORX0001", Error("matches", "abc", "a", "z"));
            Assert.Equal("FORX0003", Error("replace", "abcd", ".*?", "x"));
            Assert.Equal("FORX0003", Error("tokenize", "abba", ".?"));
            Assert.Equal("FORX0003", Error("analyze-string", "abba", "x*"));
            Assert.Equal("FORX0004", Error("replace", "abc", "b", "$"));
        }

        [Fact]
        public void AnalyzeStringBuildsMatchAndGroupElements()
        {
            NodeInfo result = (NodeInfo)Call("analyze-string", "ab 2008-12-03.", "(\\d+)-((\\d+)-\\d+)").head();
            Assert.Null(result.getParent());
            Assert.Equal(NamespaceUri.FN, result.getNamespaceUri());
            Assert.Equal("<analyze-string-result><non-match>ab </non-match><match><group nr=\"1\">2008</group>-<group nr=\"2\"><group nr=\"3\">12</group>-03</group></match><non-match>.</non-match></analyze-string-result>",
                Render(result));
            Assert.Equal("<analyze-string-result></analyze-string-result>", Render((NodeInfo)Call("analyze-string", null, "a").head()));
            Assert.Equal("<analyze-string-result><match>A</match><match>a</match></analyze-string-result>", Render((NodeInfo)Call("analyze-string", "Aa", "a", "i").head()));
        }

        private static string Render(NodeInfo node)
        {
            if (node.getNodeKind() == Saxon.Hej.type.Type.TEXT)
            {
                return node.getStringValue();
            }
            StringBuilder sb = new StringBuilder("<").Append(node.getLocalPart());
            SequenceIterator atts = node.iterateAttributeAxis(null);
            for (Item a; (a = atts.next()) != null;)
            {
                sb.Append(' ').Append(((NodeInfo)a).getLocalPart()).Append("=\"").Append(a.getStringValue()).Append('"');
            }
            sb.Append('>');
            SequenceIterator children = node.iterateChildAxis(null);
            for (Item c; (c = children.next()) != null;)
            {
                sb.Append(Render((NodeInfo)c));
            }
            return sb.Append("</").Append(node.getLocalPart()).Append('>').ToString();
        }
    }
}
