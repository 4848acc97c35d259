namespace Saxon.Hej.expr.parser
{
    using Saxon.Hej.value;

    /// <summary>
    /// A token of the XPath lexer. Punctuation, operators and operator keywords are singletons
    /// compared by reference and shown by their symbol; names, wildcards and literals are
    /// instances of the nested classes, carrying their text or value.
    /// </summary>
    public class Token
    {
        /// <summary>The "some" quantifier, equal to QuantifiedExpression.Qualifier.SOME.</summary>
        public const int SOME = QuantifiedExpression.Qualifier.SOME;

        /// <summary>
        /// What ToString shows: the punctuation or keyword itself, the text of a name, or the
        /// quoted form of a string literal.
        /// </summary>
        private readonly string symbol;

        /// <summary>
        /// Tokens are made only by the fields below and by subclasses, so the singletons can be
        /// compared with ==.
        /// </summary>
        protected Token(string symbol)
        {
            this.symbol = symbol;
        }

        public override string ToString() => symbol;

        /// <summary>
        /// Returned at the end of input or when the finish condition holds; its text only appears
        /// in messages.
        /// </summary>
        public static readonly Token EOF = new Token("<eof>");
        public static readonly Token LPAREN = new Token("(");
        public static readonly Token RPAREN = new Token(")");
        public static readonly Token LSQB = new Token("[");
        public static readonly Token RSQB = new Token("]");
        public static readonly Token LCURLY = new Token("{");
        public static readonly Token RCURLY = new Token("}");
        public static readonly Token DOT = new Token(".");
        public static readonly Token DOT_DOT = new Token("..");
        public static readonly Token SLASH = new Token("/");
        public static readonly Token SLASH_SLASH = new Token("//");
        public static readonly Token AT = new Token("@");
        public static readonly Token STAR = new Token("*");
        public static readonly Token DOLLAR = new Token("$");
        public static readonly Token COLON = new Token(":");
        public static readonly Token COLON_COLON = new Token("::");
        public static readonly Token COLON_EQUALS = new Token(":=");
        public static readonly Token VBAR = new Token("|");
        /// <summary>
        /// "||" is string concatenation, a token of its own, distinct from the union bar.
        /// </summary>
        public static readonly Token CONCAT = new Token("||");
        public static readonly Token EQUALS = new Token("=");
        public static readonly Token NE = new Token("!=");
        public static readonly Token BANG = new Token("!");
        public static readonly Token LT = new Token("<");
        public static readonly Token LE = new Token("<=");
        public static readonly Token GT = new Token(">");
        public static readonly Token GE = new Token(">=");
        /// <summary>
        /// "&lt;&lt;" and "&gt;&gt;" are node-order comparisons, lexed before "&lt;" and "&gt;" can
        /// match.
        /// </summary>
        public static readonly Token PRECEDES = new Token("<<");
        public static readonly Token FOLLOWS = new Token(">>");
        public static readonly Token PLUS = new Token("+");
        public static readonly Token MINUS = new Token("-");
        /// <summary>
        /// "=&gt;" is the arrow operator, lexed before "=" can match.
        /// </summary>
        public static readonly Token ARROW = new Token("=>");
        public static readonly Token QMARK = new Token("?");
        public static readonly Token HASH = new Token("#");
        public static readonly Token COMMA = new Token(",");
        public static readonly Token SEMICOLON = new Token(";");
        public static readonly Token PERCENT = new Token("%");
        /// <summary>"``[", which opens an XQuery string constructor.</summary>
        public static readonly Token STRING_CONSTRUCTOR_INITIAL = new Token("``[");

        /// <summary>
        /// The tokenizer returns these keyword tokens only after a complete operand; elsewhere the
        /// same words come back as NameToken.
        /// </summary>
        public static readonly Token AND = new Token("and");
        public static readonly Token OR = new Token("or");
        public static readonly Token DIV = new Token("div");
        public static readonly Token IDIV = new Token("idiv");
        public static readonly Token MOD = new Token("mod");
        public static readonly Token UNION = new Token("union");
        public static readonly Token INTERSECT = new Token("intersect");
        public static readonly Token EXCEPT = new Token("except");
        public static readonly Token TO = new Token("to");
        public static readonly Token IS = new Token("is");
        /// <summary>
        /// The F tokens are the value comparisons eq, ne, lt, le, gt and ge, as opposed to the
        /// general comparisons above.
        /// </summary>
        public static readonly Token FEQ = new Token("eq");
        public static readonly Token FNE = new Token("ne");
        public static readonly Token FLT = new Token("lt");
        public static readonly Token FLE = new Token("le");
        public static readonly Token FGT = new Token("gt");
        public static readonly Token FGE = new Token("ge");

        /// <summary>A lexical QName, NCName or EQName (Q{uri}local).</summary>
        public class NameToken : Token
        {
            public NameToken(string name) : base(name) { }
            /// <summary>
            /// The value is the token's text, the same as ToString.
            /// </summary>
            public string getValue() => ToString();
        }

        /// <summary>A name test with a wildcard part: *:local, prefix:* or Q{uri}*.</summary>
        public class Wildcard : Token
        {
            public Wildcard(string text) : base(text) { }
            public string getValue() => ToString();
        }

        /// <summary>A string literal; the value has doubled delimiters already undoubled.</summary>
        public class StringLiteral : Token
        {
            private readonly string value;
            /// <summary>
            /// The symbol doubles each double quote, so the value a"b is shown as "a""b".
            /// </summary>
            public StringLiteral(string value) : base("\"" + value.Replace("\"", "\"\"") + "\"")
            {
                this.value = value;
            }
            public string getValue() => value;
        }

        /// <summary>A numeric literal: its source text and its value (the radix, 10 for XPath literals, is not kept).</summary>
        public class NumericLiteral : Token
        {
            private readonly NumericValue value;
            public NumericLiteral(string text, NumericValue value, int radix) : base(text)
            {
                this.value = value;
            }
            public NumericValue getValue() => value;
        }
    }
}
