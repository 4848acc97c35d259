using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class TokenizerTest
    {
        private static List<Token> Tokens(string expr)
        {
            Tokenizer t = new Tokenizer();
            t.tokenize(expr, 0, -1);
            List<Token> list = new List<Token>();
            // The tokenizer holds the current token; it reads EOF once the input is used up.
            while (t.currentToken != Token.EOF)
            {
                list.Add(t.currentToken);
                t.next();
            }
            return list;
        }

        private static string Code(string expr) =>
            Assert.ThrowsAny<XPathException>(() => Tokens(expr)).getErrorCodeQName().getLocalPart();

        [Fact]
        public void TokenizesXPathLexicalRules()
        {
            // The first div starts the expression, so it is a name; the second follows an operand
            // and is the operator; the one after the nested comment follows an operator and is a
            // name again.
            List<Token> a = Tokens("div div (: a (: nested :) one :) div//p:x[@*:y != 'it''s']");
            Assert.Equal("div", ((Token.NameToken)a[0]).getValue());
            Assert.Same(Token.DIV, a[1]);
            Assert.Equal("div", ((Token.NameToken)a[2]).getValue());
            Assert.Same(Token.SLASH_SLASH, a[3]);
            Assert.Equal("p:x", ((Token.NameToken)a[4]).getValue());
            Assert.Same(Token.AT, a[6]);
            Assert.Equal("*:y", ((Token.Wildcard)a[7]).getValue());
            Assert.Same(Token.NE, a[8]);
            Assert.Equal("it's", ((Token.StringLiteral)a[9]).getValue());
            Assert.Same(Token.RSQB, a[10]);

            // The first * is a wildcard, the second multiplication; $ and f sit at indexes 4 and
            // 7.
            List<Token> b = Tokens("* * 1.5e1 ! $Q{u}v => f#2 || .5 ..");
            Assert.Same(Token.STAR, b[0]);
            Assert.Same(Token.STAR, b[1]);
            // An exponent makes a double, 1.5e1 being 15; a plain 2 is an integer and .5 a
            // decimal.
            Assert.Equal(15.0, ((DoubleValue)((Token.NumericLiteral)b[2]).getValue()).getDoubleValue());
            Assert.Same(Token.BANG, b[3]);
            Assert.Equal("Q{u}v", ((Token.NameToken)b[5]).getValue());
            Assert.Same(Token.ARROW, b[6]);
            Assert.Same(Token.HASH, b[8]);
            Assert.Equal(2L, ((Int64Value)((Token.NumericLiteral)b[9]).getValue()).longValue());
            Assert.Same(Token.CONCAT, b[10]);
            Assert.IsAssignableFrom<DecimalValue>(((Token.NumericLiteral)b[11]).getValue());
            Assert.Same(Token.DOT_DOT, b[12]);

            Tokenizer t = new Tokenizer();
            // Starting at offset 3 skips x and the two spaces, so the first token is child, and
            // peekAhead shows the :: after it.
            t.tokenize("x  child::y", 3, -1);
            Assert.Same(Token.COLON_COLON, t.peekAhead());
            Assert.Equal("child", t.currentName());
            Assert.Equal(3, t.currentTokenStartOffset);

            Assert.Equal("XPST0003", Code("1e+"));
            // A numeric literal followed directly by a name is rejected.
            Assert.Equal("XPST0003", Code("12div 3"));
            Assert.Equal("XPST0003", Code("'open"));
            // Comments nest, so the inner close leaves the outer comment unterminated.
            Assert.Equal("XPST0003", Code("(: (: :) 1"));
        }
    }
}
