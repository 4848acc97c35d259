namespace Saxon.Hej.expr.parser
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Numerics;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// The XPath lexer: splits an expression into tokens, skipping whitespace and (nested)
    /// comments. Operator keywords (div, and, eq, ...) are recognised only where an operator
    /// can occur, that is after a complete operand; elsewhere they are plain names.
    /// </summary>
    public class Tokenizer
    {
        /// <summary>Finish condition under which the expression runs to the end of the input.</summary>
        public static readonly Predicate<Tokenizer> END_OF_INPUT = t => t.inputOffset >= t.inputEnd;

        /// <summary>
        /// Checked only for unprefixed names that follow an operand.
        /// </summary>
        private static readonly Dictionary<string, Token> operatorKeywords = new Dictionary<string, Token> {
            {"and", Token.AND}, {"or", Token.OR}, {"div", Token.DIV}, {"idiv", Token.IDIV}, {"mod", Token.MOD},
            {"union", Token.UNION}, {"intersect", Token.INTERSECT}, {"except", Token.EXCEPT}, {"to", Token.TO},
            {"is", Token.IS}, {"eq", Token.FEQ}, {"ne", Token.FNE}, {"lt", Token.FLT}, {"le", Token.FLE},
            {"gt", Token.FGT}, {"ge", Token.FGE}
        };

        /// <summary>The XPath language level times ten (20, 30, 31, ...).</summary>
        public int languageLevel = 31;

        /// <summary>
        /// Holds the most recent token; Token.EOF before tokenize is called and at the end.
        /// </summary>
        public Token currentToken = Token.EOF;
        /// <summary>
        /// Offset of the current token's first character, after whitespace and comments were
        /// skipped.
        /// </summary>
        public int currentTokenStartOffset;

        private string input = "";
        private int inputOffset;
        private int inputEnd;
        /// <summary>
        /// True when the last token completed an operand; it decides whether keywords are operators
        /// and whether "*" is multiplication or a wildcard.
        /// </summary>
        private bool afterOperand;
        /// <summary>
        /// Tested before each token after whitespace is skipped; once it holds, EOF is returned.
        /// </summary>
        private Predicate<Tokenizer> finished = END_OF_INPUT;

        public void setFinishCondition(Predicate<Tokenizer> condition)
        {
            finished = condition;
        }

        /// <summary>Start tokenizing input from start up to end (-1: the end of the string), reading the first token.</summary>
        public void tokenize(string input, int start, int end)
        {
            this.input = input;
            inputOffset = start;
            // An end of -1 means the whole string.
            inputEnd = end < 0 ? input.Length : end;
            afterOperand = false;
            next();
        }

        /// <summary>Advance to the next token.</summary>
        public void next()
        {
            // Captured before lex, because afterOperand is recomputed from the new token below.
            bool precededByOperand = afterOperand;
            currentToken = lex(precededByOperand);
            // A star completes an operand only where an operand was expected, as a name test: in
            // "* * *" the first and last are wildcards and the middle one is multiplication.
            afterOperand = currentToken is Token.NameToken || currentToken is Token.Wildcard
                || currentToken is Token.StringLiteral || currentToken is Token.NumericLiteral
                || currentToken == Token.RPAREN || currentToken == Token.RSQB || currentToken == Token.RCURLY
                || currentToken == Token.DOT || currentToken == Token.DOT_DOT
                || (currentToken == Token.STAR && !precededByOperand);
        }

        /// <summary>The token after the current one, without consuming it.</summary>
        public Token peekAhead() => peekAhead(1);

        /// <summary>The token n places after the current one (1: the next), without consuming any.</summary>
        public Token peekAhead(int n)
        {
            // All tokenizer state is saved and restored so the lookahead consumes nothing; n = 0
            // returns the current token.
            Token saved = currentToken;
            int savedStart = currentTokenStartOffset, savedOffset = inputOffset;
            bool savedAfter = afterOperand;
            for (int i = 0; i < n; i++)
            {
                next();
            }
            Token ahead = currentToken;
            currentToken = saved;
            currentTokenStartOffset = savedStart;
            inputOffset = savedOffset;
            afterOperand = savedAfter;
            return ahead;
        }

        /// <summary>The text being tokenized.</summary>
        public string getInput() => input;

        /// <summary>
        /// Continue at an offset, reading the next token, after the parser has read text itself (such as an XQuery
        /// direct constructor): afterOperand tells whether an operand (so an operator) or an operand may come next.
        /// </summary>
        public void resumeAt(int offset, bool afterOperand)
        {
            inputOffset = offset;
            this.afterOperand = afterOperand;
            next();
        }

        /// <summary>The line number, from 1, of an offset in the input.</summary>
        public int getLineNumber(int offset)
        {
            // Only "\n" counts as a line end; a lone "\r" does not start a new line.
            int line = 1;
            for (int i = 0; i < offset && i < input.Length; i++)
            {
                if (input[i] == '\n')
                {
                    line++;
                }
            }
            return line;
        }

        /// <summary>The column number, from 1, of an offset in the input.</summary>
        public int getColumnNumber(int offset)
        {
            // The line starts after the last "\n" before offset: in "ab\ncd", offset 4 gives
            // column 2.
            int lineStart = offset > 0 ? input.LastIndexOf('\n', Math.Min(offset, input.Length) - 1) + 1 : 0;
            return offset - lineStart + 1;
        }

        /// <summary>The text of the current token, such as a name or a keyword.</summary>
        public string currentName() => currentToken is Token.NameToken n ? n.getValue() : currentToken.ToString();

        private XPathException error(string message)
        {
            // The offset reported is where the current token starts; XPST0003 is the static syntax
            // error code.
            return new XPathException(message + " at offset " + currentTokenStartOffset, "XPST0003");
        }

        /// <summary>
        /// Past the end this gives '\0', so lookahead needs no bounds checks and never matches a
        /// token character.
        /// </summary>
        private char at(int i) => i < inputEnd ? input[i] : '\0';

        private Token lex(bool precededByOperand)
        {
            // Whitespace is skipped first, so the start offset points at the token itself and the
            // finish condition sees the next real token.
            skipSpaceAndComments();
            currentTokenStartOffset = inputOffset;
            if (inputOffset >= inputEnd || finished(this))
            {
                return Token.EOF;
            }
            char c = input[inputOffset];
            char d = at(inputOffset + 1);
            switch (c)
            {
                case '"':
                case '\'':
                    return readString(c);
                case '.':
                    // ".5" is a number; ".." is checked before "." so it is not read as two
                    // tokens.
                    if (d >= '0' && d <= '9') return readNumber();
                    return punct(d == '.' ? 2 : 1, d == '.' ? Token.DOT_DOT : Token.DOT);
                case '(': return punct(1, Token.LPAREN);
                case ')': return punct(1, Token.RPAREN);
                case '[': return punct(1, Token.LSQB);
                case ']': return punct(1, Token.RSQB);
                case '{': return punct(1, Token.LCURLY);
                case '}': return punct(1, Token.RCURLY);
                case '@': return punct(1, Token.AT);
                case '$': return punct(1, Token.DOLLAR);
                case ',': return punct(1, Token.COMMA);
                case ';': return punct(1, Token.SEMICOLON);
                case '%': return punct(1, Token.PERCENT);
                case '`':
                    if (d == '`' && at(inputOffset + 2) == '[') return punct(3, Token.STRING_CONSTRUCTOR_INITIAL);
                    // A backtick not starting "``[" falls through to the error below.
                    break;
                case '+': return punct(1, Token.PLUS);
                case '-': return punct(1, Token.MINUS);
                case '?': return punct(1, Token.QMARK);
                case '#': return punct(1, Token.HASH);
                // Two-character operators are tried before their one-character prefixes.
                case '/': return d == '/' ? punct(2, Token.SLASH_SLASH) : punct(1, Token.SLASH);
                case '|': return d == '|' ? punct(2, Token.CONCAT) : punct(1, Token.VBAR);
                case '!': return d == '=' ? punct(2, Token.NE) : punct(1, Token.BANG);
                case '=': return d == '>' ? punct(2, Token.ARROW) : punct(1, Token.EQUALS);
                case '<': return d == '=' ? punct(2, Token.LE) : d == '<' ? punct(2, Token.PRECEDES) : punct(1, Token.LT);
                case '>': return d == '=' ? punct(2, Token.GE) : d == '>' ? punct(2, Token.FOLLOWS) : punct(1, Token.GT);
                case ':':
                    if (d == ':') return punct(2, Token.COLON_COLON);
                    return d == '=' ? punct(2, Token.COLON_EQUALS) : punct(1, Token.COLON);
                case '*':
                    // "*:local" is a wildcard only where an operand is expected; after an operand
                    // the star is multiplication and the colon is lexed on its own.
                    if (!precededByOperand && d == ':' && NameChecker.isNCNameStartChar(at(inputOffset + 2)))
                    {
                        inputOffset += 2;
                        return new Token.Wildcard("*:" + readNCName());
                    }
                    return punct(1, Token.STAR);
            }
            if (c >= '0' && c <= '9')
            {
                return readNumber();
            }
            // Checked before NCNames because "Q" is itself a name start character.
            if (c == 'Q' && d == '{')
            {
                return readEQName();
            }
            if (NameChecker.isNCNameStartChar(c))
            {
                string name = readNCName();
                // A prefixed name needs the colon with no spaces round it; "a : b" gives three
                // tokens.
                if (at(inputOffset) == ':' && NameChecker.isNCNameStartChar(at(inputOffset + 1)))
                {
                    inputOffset++;
                    return new Token.NameToken(name + ":" + readNCName());
                }
                if (at(inputOffset) == ':' && at(inputOffset + 1) == '*')
                {
                    inputOffset += 2;
                    return new Token.Wildcard(name + ":*");
                }
                // Keywords only after an operand: in "div div div" the first and last are names
                // and the middle one is the operator. Prefixed names never reach here.
                if (precededByOperand && operatorKeywords.TryGetValue(name, out Token keyword))
                {
                    return keyword;
                }
                return new Token.NameToken(name);
            }
            throw error("Unexpected character '" + c + "' in expression");
        }

        private Token punct(int length, Token token)
        {
            inputOffset += length;
            return token;
        }

        private void skipSpaceAndComments()
        {
            while (inputOffset < inputEnd)
            {
                char c = input[inputOffset];
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
                {
                    inputOffset++;
                }
                else if (c == '(' && at(inputOffset + 1) == ':')
                {
                    int start = inputOffset;
                    // Depth counting allows nested comments: "(: a (: b :) c :)" is skipped as
                    // one. Depth starts at 0 and the first "(:" raises it to 1.
                    int depth = 0;
                    do
                    {
                        if (inputOffset >= inputEnd)
                        {
                            // The error points at where the unclosed comment began.
                            currentTokenStartOffset = start;
                            throw error("Unclosed comment");
                        }
                        if (input[inputOffset] == '(' && at(inputOffset + 1) == ':')
                        {
                            depth++;
                            inputOffset += 2;
                        }
                        else if (input[inputOffset] == ':' && at(inputOffset + 1) == ')')
                        {
                            depth--;
                            inputOffset += 2;
                        }
                        else
                        {
                            inputOffset++;
                        }
                    } while (depth > 0);
                }
                else
                {
                    return;
                }
            }
        }

        private string readNCName()
        {
            int start = inputOffset;
            while (inputOffset < inputEnd && NameChecker.isNCNameChar(input[inputOffset]))
            {
                inputOffset++;
            }
            return input.Substring(start, inputOffset - start);
        }

        private Token readEQName()
        {
            // The search starts after "Q{"; the closing brace must lie before inputEnd.
            int close = input.IndexOf('}', inputOffset + 2);
            if (close < 0 || close >= inputEnd)
            {
                throw error("Missing '}' in EQName");
            }
            // The text kept includes "Q{" and "}", so the token text is the full EQName, such as
            // "Q{u}local".
            string uri = input.Substring(inputOffset, close + 1 - inputOffset);
            // Searching from index 2 skips the opening brace after "Q".
            if (uri.IndexOf('{', 2) >= 0)
            {
                throw error("'{' is not allowed in the URI of an EQName");
            }
            inputOffset = close + 1;
            // "Q{u}*" is a wildcard on the namespace.
            if (at(inputOffset) == '*')
            {
                inputOffset++;
                return new Token.Wildcard(uri + "*");
            }
            if (!NameChecker.isNCNameStartChar(at(inputOffset)))
            {
                throw error("Missing local name after " + uri);
            }
            return new Token.NameToken(uri + readNCName());
        }

        private Token readString(char delimiter)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Scanning starts after the opening quote.
            int i = inputOffset + 1;
            while (true)
            {
                if (i >= inputEnd)
                {
                    throw error("Unmatched quote in expression");
                }
                char c = input[i++];
                // A doubled delimiter stands for one literal delimiter: 'it''s' gives it's. The
                // other kind of quote is an ordinary character.
                if (c == delimiter)
                {
                    if (at(i) != delimiter)
                    {
                        break;
                    }
                    i++;
                }
                sb.Append(c);
            }
            // Continues after the closing quote.
            inputOffset = i;
            return new Token.StringLiteral(sb.ToString());
        }

        private Token readNumber()
        {
            int start = inputOffset;
            bool isDecimal = false, isDouble = false;
            skipDigits();
            // A decimal point makes the literal a decimal: "1.5" and "1." both do.
            if (at(inputOffset) == '.')
            {
                isDecimal = true;
                inputOffset++;
                skipDigits();
            }
            char e = at(inputOffset);
            // An exponent makes the literal a double, with or without a point: "1.5e3" is a
            // double.
            if (e == 'e' || e == 'E')
            {
                isDouble = true;
                inputOffset++;
                if (at(inputOffset) == '+' || at(inputOffset) == '-')
                {
                    inputOffset++;
                }
                if (at(inputOffset) < '0' || at(inputOffset) > '9')
                {
                    throw error("Missing exponent digits in numeric literal");
                }
                skipDigits();
            }
            string text = input.Substring(start, inputOffset - start);
            // A literal run straight into a name or a further point is an error, so "12abc" and
            // "1.2.3" are rejected.
            if (NameChecker.isNCNameStartChar(at(inputOffset)) || at(inputOffset) == '.')
            {
                throw error("Invalid numeric literal " + text + at(inputOffset));
            }
            NumericValue value;
            if (isDouble)
            {
                // Invariant culture makes "." the decimal point whatever the machine's locale.
                value = new DoubleValue(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            else if (isDecimal)
            {
                value = (NumericValue)BigDecimalValue.makeDecimalValue(text, true).asAtomic();
            }
            else
            {
                // BigInteger takes integer literals of any length without overflow.
                value = IntegerValue.makeIntegerValue(BigInteger.Parse(text, CultureInfo.InvariantCulture));
            }
            return new Token.NumericLiteral(text, value, 10);
        }

        private void skipDigits()
        {
            while (inputOffset < inputEnd && input[inputOffset] >= '0' && input[inputOffset] <= '9')
            {
                inputOffset++;
            }
        }
    }
}
