namespace Saxon.Hej.expr.parser
{
    using System;
    using System.Collections.Generic;
    using Saxon.Ejava.util.function;
    using Predicate = System.Predicate<Tokenizer>;
    using Saxon.Hej.expr.flwor;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.functions;
    using Saxon.Hej.functions.hof;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;
    using Saxon.Hej.z;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// A recursive-descent parser for XPath 3.1 (with the XPath 4.0 additions used by the function
    /// library: keyword arguments, the fn keyword, string and variable lookup keys, and at language
    /// level 40 full FLWOR expressions). It builds the expression tree directly; names are resolved
    /// against the static context as they are read, and static function calls are bound through the
    /// context's function library. Subclasses parse subsets (patterns, schema selectors) or supersets.
    /// </summary>
    public class XPathParser
    {
        /// <summary>A fast path for very short expressions: returns the expression, or null to let the full parser run.</summary>
        public interface Accelerator
        {
            /// <summary>
            /// t is a fresh tokenizer, not the parser's own. Returns null to let the full parser
            /// run.
            /// </summary>
            Expression parse(Tokenizer t, StaticContext env, string expression, int start, Predicate finished);
        }

        protected Tokenizer t;
        protected StaticContext env;
        protected IntPredicateProxy charChecker;
        protected QNameParser qNameParser;
        protected ParserExtension parserExtension = new ParserExtension();
        protected CodeInjector codeInjector;
        /// <summary>
        /// Stays 31 until a static context gives the XPath version; 40 or more turns on XPath 4.0
        /// syntax.
        /// </summary>
        protected int languageVersion = 31;
        private Accelerator accelerator;
        /// <summary>
        /// Local variables in scope, in declaration order, with the innermost last.
        /// </summary>
        private readonly List<LocalBinding> rangeVariables = new List<LocalBinding>();
        /// <summary>
        /// One entry per inline function being parsed, with the outermost first.
        /// </summary>
        private readonly List<InlineScope> inlineScopes = new List<InlineScope>();

        /// <summary>The variables of an inline function being parsed, and those it captures from outside.</summary>
        private sealed class InlineScope
        {
            /// <summary>
            /// The index in rangeVariables where this function's parameters start; the entries
            /// before it belong to enclosing levels.
            /// </summary>
            internal int start;
            internal readonly List<UserFunctionParameter> captured = new List<UserFunctionParameter>();
            /// <summary>
            /// Parallel to captured: the expression in the enclosing level that supplies each
            /// captured value.
            /// </summary>
            internal readonly List<Expression> capturedFrom = new List<Expression>();
        }

        public XPathParser(StaticContext env)
        {
            this.env = env;
            // env may be null here; prepare, which every parse call runs, sets these from the
            // context given then.
            if (env != null)
            {
                charChecker = env.getConfiguration().getValidCharacterChecker();
                languageVersion = env.getXPathVersion();
            }
        }

        public Tokenizer getTokenizer() => t;

        public StaticContext getStaticContext() => env;

        public void setParserExtension(ParserExtension extension)
        {
            parserExtension = extension;
        }

        public void setCodeInjector(CodeInjector injector)
        {
            codeInjector = injector;
        }

        public CodeInjector getCodeInjector() => codeInjector;

        /// <summary>
        /// Greater than 0 within a catch clause; only then do the err: variable names bind to the
        /// error information.
        /// </summary>
        private int catchDepth;

        /// <summary>The number of catch clauses the expression is parsed within; within one, $err:code and the other error variables are bound.</summary>
        public void setCatchDepth(int depth)
        {
            catchDepth = depth;
        }

        public void setAccelerator(Accelerator accelerator)
        {
            this.accelerator = accelerator;
        }

        public void setQNameParser(QNameParser parser)
        {
            qNameParser = parser;
        }

        /// <summary>True if XPath 4.0 syntax is accepted.</summary>
        public bool isAllowXPath40Syntax() => languageVersion >= 40;

        /// <summary>
        /// Parse an expression that starts at <paramref name="start"/> in the string and runs until the
        /// finish condition holds (the end of the input, or a terminating token of a host language).
        /// </summary>
        public virtual Expression parse(string expression, int start, Predicate finished, StaticContext env)
        {
            prepare(env);
            // The accelerator is bypassed when a code injector is set, because its result would
            // not pass through makeTracer. It gets a tokenizer of its own, so t is untouched when
            // it gives up.
            if (accelerator != null && codeInjector == null)
            {
                Expression quick = accelerator.parse(new Tokenizer(), env, expression, start, finished);
                if (quick != null)
                {
                    // A quick result is returned as it is, without the end-of-input check or a
                    // location set here.
                    return quick;
                }
            }
            startTokenizer(expression, start, finished);
            Expression exp = parseExpression();
            // The tokenizer also reports EOF where the finish condition holds, so a host
            // language's terminator ends the expression here; any other leftover token is an
            // error.
            if (t.currentToken != Token.EOF)
            {
                grumble("Unexpected token " + currentTokenDisplay() + " beyond end of expression");
            }
            // A location is set only if the root of the tree has none.
            setLocation(exp, start);
            return exp;
        }

        /// <summary>Parse a sequence type, such as <c>xs:integer*</c>, taking up the whole string.</summary>
        public SequenceType parseSequenceType(string input, StaticContext env)
        {
            prepare(env);
            startTokenizer(input, 0, Tokenizer.END_OF_INPUT);
            SequenceType type = parseSequenceType();
            if (t.currentToken != Token.EOF)
            {
                grumble("Unexpected token " + currentTokenDisplay() + " beyond end of SequenceType");
            }
            return type;
        }

        /// <summary>Take the settings of the static context for the text about to be parsed.</summary>
        protected void prepare(StaticContext env)
        {
            this.env = env;
            charChecker = env.getConfiguration().getValidCharacterChecker();
            languageVersion = env.getXPathVersion();
            // A parser is made only when none is set, so one given through setQNameParser, or made
            // on an earlier call, stays in use.
            qNameParser ??= new QNameParser(env.getNamespaceResolver());
        }

        /// <summary>Start a new tokenizer on the text, reading its first token.</summary>
        protected void startTokenizer(string input, int start, Predicate finished)
        {
            t = new Tokenizer();
            t.languageLevel = languageVersion;
            t.setFinishCondition(finished);
            try
            {
                t.tokenize(input, start, -1);
            }
            catch (XPathException e)
            {
                // A lexical error in the first token goes through grumble, so it is reported as
                // XPST0003 with a line and column.
                grumble(e.Message);
            }
        }

        // ---- tokens, keywords, names, errors and locations ----

        /// <summary>Move to the next token, reporting a lexical error as a syntax error at its position.</summary>
        public void nextToken()
        {
            try
            {
                t.next();
            }
            catch (XPathException e)
            {
                // A lexical error becomes a syntax error at the current token's offset.
                grumble(e.Message);
            }
        }

        /// <summary>Check that the current token is the expected one, and move past it.</summary>
        public void readToken(Token expected)
        {
            if (t.currentToken != expected)
            {
                grumble("expected \"" + expected + "\", found " + currentTokenDisplay());
            }
            nextToken();
        }

        /// <summary>True if the current token is the given word (a name, or an operator keyword).</summary>
        public bool isKeyword(string word) => !(t.currentToken is Token.StringLiteral) && t.currentName() == word;

        /// <summary>True if the current token is the first word and the next token the second.</summary>
        public bool isKeywordPair(string first, string second)
        {
            if (!isKeyword(first))
            {
                return false;
            }
            // For pairs such as ('for', '$'), the second word is compared with the token's text,
            // because '$' is not a name token.
            Token ahead = t.peekAhead();
            return !(ahead is Token.StringLiteral) && (ahead is Token.NameToken n ? n.getValue() : ahead.ToString()) == second;
        }

        /// <summary>Move past the given word if it is the current token.</summary>
        public bool tryKeyword(string word)
        {
            if (isKeyword(word))
            {
                nextToken();
                return true;
            }
            return false;
        }

        public void readKeyword(string word)
        {
            if (!isKeyword(word))
            {
                grumble("expected \"" + word + "\", found " + currentTokenDisplay());
            }
            nextToken();
        }

        /// <summary>Read a name (a lexical QName or EQName), returning it as written.</summary>
        public string readName()
        {
            Token tok = asName(t.currentToken);
            if (!(tok is Token.NameToken n))
            {
                grumble("expected a name, found " + currentTokenDisplay());
                // grumble always throws, so this return is never reached.
                return null;
            }
            nextToken();
            return n.getValue();
        }

        /// <summary>An operator keyword where an operand is expected (as in "return div") is a name.</summary>
        private static Token asName(Token tok)
        {
            string s = tok.ToString();
            // Only plain Token instances qualify; subclasses (names, literals, wildcards) come
            // back unchanged. The text must be longer than one character and begin with a letter,
            // which picks out word operators and excludes symbols.
            return tok.GetType() == typeof(Token) && s.Length > 1 && char.IsLetter(s[0]) ? new Token.NameToken(s) : tok;
        }

        /// <summary>The current token as it should appear in an error message.</summary>
        public string currentTokenDisplay()
        {
            Token tok = t.currentToken;
            if (tok is Token.NameToken n)
            {
                return "name \"" + n.getValue() + "\"";
            }
            // End of input is named in words, string literals appear as the token prints them, and
            // other tokens are quoted.
            return tok == Token.EOF ? "end of input" : tok is Token.StringLiteral ? tok.ToString() : "\"" + tok + "\"";
        }

        /// <summary>Report a syntax error (XPST0003) at the current token.</summary>
        public void grumble(string message)
        {
            grumble(message, "XPST0003");
        }

        public void grumble(string message, string errorCode)
        {
            // Before a tokenizer exists, the offset is 0.
            grumble(message, errorCode, t == null ? 0 : t.currentTokenStartOffset);
        }

        /// <summary>Report a static error at an offset in the expression; the message and location give its line and column.</summary>
        public void grumble(string message, string errorCode, int offset)
        {
            Location loc = makeLocation(offset);
            int line = t == null ? 1 : t.getLineNumber(offset), column = t == null ? 1 : t.getColumnNumber(offset);
            // The message gives the line and column within the expression; the location gives them
            // relative to the containing construct (see makeLocation).
            XPathException err = new XPathException(message + " at line " + line + ", column " + column + " of the expression", errorCode, loc);
            err.setIsStaticError(true);
            // grumble never returns normally, and callers rely on this: none of them checks
            // anything after the call.
            throw err;
        }

        public Location makeLocation() => makeLocation(t.currentTokenStartOffset);

        /// <summary>The location of an offset in the expression, relative to the construct that contains it.</summary>
        public Location makeLocation(int offset)
        {
            Location outer = env?.getContainingLocation();
            int line = t == null ? 1 : t.getLineNumber(offset), column = t == null ? 1 : t.getColumnNumber(offset);
            if (outer != null && outer.getLineNumber() > 0)
            {
                return new Loc(outer.getSystemId(), outer.getLineNumber() + line - 1, column);
            }
            // With no usable containing line, the line number is relative to the expression
            // itself.
            return new Loc(outer?.getSystemId(), line, column);
        }

        public void setLocation(Expression exp)
        {
            setLocation(exp, t.currentTokenStartOffset);
        }

        /// <summary>Give the expression the location of an offset, unless it has a location already.</summary>
        public void setLocation(Expression exp, int offset)
        {
            if (Loc.isUnknown(exp.getLocation()))
            {
                exp.setLocation(makeLocation(offset));
            }
        }

        /// <summary>The expression as it should appear in the tree: passed through the code injector, if any.</summary>
        public Expression makeTracer(Expression exp, StructuredQName qName)
        {
            return codeInjector == null ? exp : codeInjector.inject(exp);
        }

        /// <summary>Resolve a lexical QName or EQName; an unprefixed name gets the given namespace.</summary>
        public StructuredQName makeStructuredQName(string lexicalName, NamespaceUri defaultUri)
        {
            try
            {
                // Falls back to a parser for the static context's resolver when none is set.
                return (qNameParser ?? new QNameParser(env.getNamespaceResolver())).parse(lexicalName, defaultUri);
            }
            catch (XPathException e)
            {
                // The error code from name resolution is kept; XPST0003 is used if it has none.
                grumble(e.Message, e.getErrorCodeQName()?.getLocalPart() ?? "XPST0003");
                return null;
            }
        }

        // ---- range variables ----

        /// <summary>Bring a variable into scope for the expressions parsed from now on.</summary>
        public void declareRangeVariable(LocalBinding binding)
        {
            rangeVariables.Add(binding);
        }

        /// <summary>Take the most recently declared range variable out of scope.</summary>
        public void undeclareRangeVariable()
        {
            // Scopes nest strictly, so each call must match the most recent declareRangeVariable
            // or the wrong variable leaves scope. Calling it on an empty list throws.
            rangeVariables.RemoveAt(rangeVariables.Count - 1);
        }

        /// <summary>A reference to the variable in scope with the given name.</summary>
        protected Expression bindVariable(StructuredQName name) => bindVariable(name, inlineScopes.Count);

        /// <summary>
        /// Find the variable within inline function level <paramref name="level"/> (0 being the outermost
        /// expression). A local variable of an enclosing level is captured: it becomes an extra parameter of
        /// the inline function, bound to its value when the function item is created.
        /// </summary>
        private Expression bindVariable(StructuredQName name, int level)
        {
            // Level L owns the rangeVariables entries from the start of inline scope L-1 (or 0 at
            // the outermost level) up to the start of scope L (or the end of the list for the
            // innermost level). Example: with rangeVariables [$a, $b, $p] and one scope starting
            // at 2, level 0 searches $a and $b, and level 1 searches only $p.
            int low = level == 0 ? 0 : inlineScopes[level - 1].start;
            int high = level == inlineScopes.Count ? rangeVariables.Count : inlineScopes[level].start;
            // Searching from the end lets a later declaration of a name hide an earlier one with
            // the same name, as in 'for $x in A, $x in B'.
            for (int i = high - 1; i >= low; i--)
            {
                if (rangeVariables[i].getVariableQName().Equals(name))
                {
                    return new LocalVariableReference(rangeVariables[i]);
                }
            }
            // At level 0 nothing local matched, so the catch error variables are tried, then the
            // variables the static context itself declares.
            if (level == 0)
            {
                // The err: variables are recognised only within a catch clause; elsewhere the name
                // falls through to the static context like any other.
                if (catchDepth > 0 && System.Array.IndexOf(StandardNames.errorVariables, name) >= 0)
                {
                    return new DynamicErrorInfo(name.getLocalPart());
                }
                return env.bindVariable(name);
            }
            // A variable this inline function has already captured is reused, so each outer
            // variable becomes at most one extra parameter however often the body refers to it.
            InlineScope scope = inlineScopes[level - 1];
            foreach (UserFunctionParameter p in scope.captured)
            {
                if (p.getVariableQName().Equals(name))
                {
                    return new LocalVariableReference(p);
                }
            }
            // The recursion captures through every enclosing inline function in turn. For a
            // variable two levels out, the middle function captures it too, and the inner one is
            // bound to the middle one's parameter.
            Expression outer = bindVariable(name, level - 1);
            // Only local variables are captured. A global variable, or anything that is not a
            // variable reference (such as the error information of a catch clause), is referred to
            // directly.
            if (!(outer is VariableReference v) || (v.getBinding() != null && v.getBinding().isGlobal()))
            {
                return outer;
            }
            UserFunctionParameter param = new UserFunctionParameter();
            param.setVariableQName(name);
            // The captured parameter keeps the declared type of the outer variable; a reference
            // with no binding gets item()*.
            param.setRequiredType(v.getBinding()?.getRequiredType() ?? SequenceType.ANY_SEQUENCE);
            // captured and capturedFrom stay parallel: entry i of capturedFrom supplies the value
            // of captured parameter i when the function item is created.
            scope.captured.Add(param);
            scope.capturedFrom.Add(outer);
            return new LocalVariableReference(param);
        }

        // ---- expressions ----

        /// <summary>Expr: one or more ExprSingle separated by commas.</summary>
        public Expression parseExpression()
        {
            int offset = t.currentTokenStartOffset;
            Expression first = parseExprSingle();
            // A single ExprSingle is returned as it is; only a comma makes a Block.
            if (t.currentToken != Token.COMMA)
            {
                return first;
            }
            List<Expression> list = new List<Expression> { first };
            while (t.currentToken == Token.COMMA)
            {
                nextToken();
                list.Add(parseExprSingle());
            }
            Expression block = new Block(list.ToArray());
            setLocation(block, offset);
            return block;
        }

        /// <summary>ExprSingle: a for, let, quantified or conditional expression, an extension's syntax, or an OrExpr.</summary>
        public virtual Expression parseExprSingle()
        {
            // The extension is asked first, so it can claim any token, including the keywords
            // handled below.
            Expression ext = parserExtension.parseExtendedExprSingle(this);
            if (ext != null)
            {
                return ext;
            }
            // These keywords start their forms only when the next token fits ('$' or '(').
            // Otherwise the word is parsed as an ordinary name, such as a child element called
            // 'for'.
            if (t.currentToken is Token.NameToken)
            {
                Token ahead = t.peekAhead();
                switch (t.currentName())
                {
                    case "for":
                    case "let":
                        // At XPath 4.0, every for or let followed by '$' is read as a full FLWOR
                        // expression, and window clauses are accepted.
                        if (isAllowXPath40Syntax() && (ahead == Token.DOLLAR || isKeywordPair("for", "tumbling") || isKeywordPair("for", "sliding")))
                        {
                            return parseFLWORExpression();
                        }
                        if (ahead == Token.DOLLAR)
                        {
                            return parseForOrLetExpression();
                        }
                        break;
                    case "some":
                    case "every":
                        if (ahead == Token.DOLLAR)
                        {
                            return parseQuantifiedExpression();
                        }
                        break;
                    case "if":
                        if (ahead == Token.LPAREN)
                        {
                            return parseIfExpression();
                        }
                        break;
                }
            }
            // OR_PRECEDENCE is the lowest precedence, so every binary operator is accepted here.
            return parseBinaryExpression(parseTypeExpression(), OR_PRECEDENCE);
        }

        /// <summary>
        /// XPath 3.1 for and let expressions: each binding clause becomes a ForExpression or LetExpression
        /// nested around the next, with the return expression innermost.
        /// </summary>
        protected Expression parseForOrLetExpression()
        {
            int offset = t.currentTokenStartOffset;
            // The first keyword decides the kind of every clause. After a comma only '$name'
            // follows, so 'for $a in A, $b in B' makes two for clauses.
            bool isFor = isKeyword("for");
            List<Assignation> clauses = new List<Assignation>();
            do
            {
                // Passes over 'for' or 'let' the first time, then over each comma.
                nextToken();
                int clauseOffset = t.currentTokenStartOffset;
                readToken(Token.DOLLAR);
                StructuredQName name = makeStructuredQName(readName(), NamespaceUri.NULL);
                Assignation clause = isFor ? new ForExpression() : (Assignation)new LetExpression();
                clause.setVariableQName(name);
                if (isFor)
                {
                    readKeyword("in");
                }
                else
                {
                    readToken(Token.COLON_EQUALS);
                }
                clause.setSequence(parseExprSingle());
                setLocation(clause, clauseOffset);
                // Declared after its binding sequence has been parsed: the sequence cannot see its
                // own variable, but later clauses and the return expression can.
                declareRangeVariable(clause);
                clauses.Add(clause);
            } while (t.currentToken == Token.COMMA);
            return finishRangeClauses(clauses, "return", offset);
        }

        /// <summary>The expression after the keyword, as the action of the range clauses nested from the last one out.</summary>
        private Expression finishRangeClauses(List<Assignation> clauses, string keyword, int offset)
        {
            readKeyword(keyword);
            Expression action = parseExprSingle();
            // Built from the last clause outwards, so each clause's action is the next clause. One
            // undeclare per clause matches the declarations made while the clauses were read.
            // Example: 'for $a in A, $b in B return R' becomes for $a in A return (for $b in B
            // return R).
            for (int i = clauses.Count - 1; i >= 0; i--)
            {
                clauses[i].setAction(action);
                action = clauses[i];
                undeclareRangeVariable();
            }
            setLocation(action, offset);
            return makeTracer(action, null);
        }

        /// <summary>
        /// A FLWOR expression (XPath 4.0): for, let, window, where, count, order by and group by clauses,
        /// then return. Each variable is in scope from the clause after the one binding it (a window's
        /// condition variables from their condition); after group by, each variable of the expression is
        /// bound anew, to its grouping key or to the concatenated values of the group.
        /// </summary>
        protected virtual Expression parseFLWORExpression()
        {
            int offset = t.currentTokenStartOffset;
            List<Clause> clauses = new List<Clause>();
            List<LocalVariableBinding> vars = new List<LocalVariableBinding>();
            // declared counts every binding this expression puts in scope, including the fresh
            // ones made by group by, so that exactly that many are removed after the return
            // expression.
            int declared = 0;
            // Null bindings (positional or window variables that were not written) are skipped and
            // take no scope entry.
            void declare(LocalVariableBinding b)
            {
                if (b != null)
                {
                    declareRangeVariable(b);
                    vars.Add(b);
                    declared++;
                }
            }
            while (true)
            {
                if (isKeywordPair("for", "tumbling") || isKeywordPair("for", "sliding"))
                {
                    clauses.Add(parseWindowClause(declare));
                }
                else if (isKeywordPair("for", "$"))
                {
                    do
                    {
                        nextToken();
                        LocalVariableBinding v = readVariableBinding(SequenceType.SINGLE_ITEM);
                        // 'allowing empty' comes after the variable and its type, before 'at'. The
                        // variable's type then also allows the empty sequence, keeping the same
                        // item type.
                        bool allowingEmpty = isKeywordPair("allowing", "empty");
                        if (allowingEmpty)
                        {
                            nextToken();
                            nextToken();
                            v = new LocalVariableBinding(v.getVariableQName(), SequenceType.optional(v.getRequiredType().getPrimaryType()));
                        }
                        // The positional variable takes no 'as' type; it is always a single
                        // integer.
                        LocalVariableBinding position = tryKeyword("at") ? readVariableBinding(SequenceType.SINGLE_INTEGER, false) : null;
                        readKeyword("in");
                        // The binding sequence is parsed before the new variables are declared, so
                        // it cannot refer to them.
                        ForClause f = new ForClause(v, position, parseExprSingle());
                        f.setAllowingEmpty(allowingEmpty);
                        clauses.Add(f);
                        declare(v);
                        declare(position);
                    } while (t.currentToken == Token.COMMA);
                }
                else if (isKeywordPair("let", "$"))
                {
                    do
                    {
                        nextToken();
                        LocalVariableBinding v = readVariableBinding(SequenceType.ANY_SEQUENCE);
                        readToken(Token.COLON_EQUALS);
                        clauses.Add(new LetClause(v, parseExprSingle()));
                        declare(v);
                    } while (t.currentToken == Token.COMMA);
                }
                else if (clauses.Count > 0 && isKeyword("where"))
                {
                    nextToken();
                    clauses.Add(new WhereClause(parseExprSingle()));
                }
                else if (clauses.Count > 0 && isKeywordPair("count", "$"))
                {
                    nextToken();
                    LocalVariableBinding v = readVariableBinding(SequenceType.SINGLE_INTEGER, false);
                    clauses.Add(new CountClause(v));
                    declare(v);
                }
                else if (clauses.Count > 0 && (isKeywordPair("order", "by") || isKeywordPair("stable", "order")))
                {
                    clauses.Add(parseOrderByClause());
                }
                else if (clauses.Count > 0 && isKeywordPair("group", "by"))
                {
                    // vars is emptied after group by, so later clauses, and a later group by, see
                    // only the bindings it makes. The older bindings stay in rangeVariables, but
                    // they are hidden because each new binding has the same name and is found
                    // first.
                    GroupByClause g = parseGroupByClause(clauses, vars, declare);
                    vars.Clear();
                    foreach (LocalVariableBinding b in g.getRangeVariables())
                    {
                        declare(b);
                    }
                    clauses.Add(g);
                }
                else
                {
                    break;
                }
            }
            readKeyword("return");
            Expression action = parseExprSingle();
            // Every binding stays in scope until the return expression has been parsed; then all
            // are removed together.
            for (int i = 0; i < declared; i++)
            {
                undeclareRangeVariable();
            }
            Expression flwor = new FLWORExpression(clauses, action);
            setLocation(flwor, offset);
            return makeTracer(flwor, null);
        }

        /// <summary>"$name", with an optional "as" type when <paramref name="typed"/>: a new variable, of the default type if none is declared.</summary>
        private LocalVariableBinding readVariableBinding(SequenceType defaultType, bool typed = true)
        {
            readToken(Token.DOLLAR);
            StructuredQName name = makeStructuredQName(readName(), NamespaceUri.NULL);
            SequenceType type = defaultType;
            // Positional, count and window condition variables pass typed=false, so no 'as' is
            // read after them.
            if (typed && tryKeyword("as"))
            {
                type = parseSequenceType();
                // For a 'for' variable (default one item), the declared type describes each item,
                // so its occurrence indicator is replaced by exactly one. Example: 'as
                // xs:integer*' binds each item as xs:integer.
                if (defaultType == SequenceType.SINGLE_ITEM)
                {
                    type = SequenceType.one(type.getPrimaryType());
                }
            }
            return new LocalVariableBinding(name, type);
        }

        /// <summary>(stable)? order by: keys, each with an optional direction, empty order and collation.</summary>
        private OrderByClause parseOrderByClause()
        {
            tryKeyword("stable");
            readKeyword("order");
            readKeyword("by");
            List<SortKeyDefinition> keys = new List<SortKeyDefinition>();
            while (true)
            {
                // Each key is one ExprSingle, so commas separate keys rather than forming a
                // sequence.
                SortKeyDefinition key = new SortKeyDefinition(parseExprSingle());
                if (tryKeyword("descending"))
                {
                    key.setOrder(new StringLiteral("descending"));
                }
                else
                {
                    // ascending is the default, so it only needs to be passed over.
                    tryKeyword("ascending");
                }
                if (tryKeyword("empty"))
                {
                    bool greatest = tryKeyword("greatest");
                    if (!greatest)
                    {
                        readKeyword("least");
                    }
                    key.setEmptyLeast(!greatest);
                }
                else
                {
                    // Without an 'empty' modifier, the default comes from isEmptyLeastByDefault,
                    // which a subclass may change.
                    key.setEmptyLeast(isEmptyLeastByDefault());
                }
                if (tryKeyword("collation"))
                {
                    key.setCollationNameExpression(new StringLiteral(readCollationName()));
                }
                keys.Add(key);
                if (t.currentToken != Token.COMMA)
                {
                    return new OrderByClause(keys.ToArray());
                }
                nextToken();
            }
        }

        /// <summary>Whether empty sort keys come first where an order by clause does not say (an XQuery prolog may declare otherwise).</summary>
        protected virtual bool isEmptyLeastByDefault() => true;

        /// <summary>A collation URI given as a string literal; it must be one the configuration knows (XQST0076).</summary>
        private string readCollationName()
        {
            if (!(t.currentToken is Token.StringLiteral s))
            {
                grumble("expected a collation URI, found " + currentTokenDisplay());
                return null;
            }
            // The collation is checked before the literal is passed over, so an unknown one is
            // reported at the literal itself.
            if (env.getConfiguration().getCollation(s.getValue()) == null)
            {
                grumble("Unknown collation " + s.getValue(), "XQST0076");
            }
            nextToken();
            return s.getValue();
        }

        /// <summary>
        /// group by $k (:= E)? (collation C)?, ...: a binding with ":=" adds a let clause before the grouping. Each
        /// variable of the FLWOR expression in scope (the last bound with each name) gets a new binding after it.
        /// </summary>
        private GroupByClause parseGroupByClause(List<Clause> clauses, List<LocalVariableBinding> vars, Action<LocalVariableBinding> declare)
        {
            // Passes over 'group' and 'by', which the caller has already matched.
            nextToken();
            nextToken();
            GroupByClause g = new GroupByClause();
            List<LocalVariableBinding> keys = new List<LocalVariableBinding>();
            do
            {
                // The comma between grouping specs is consumed at the top of each later round; the
                // loop test only looks at it.
                if (keys.Count > 0)
                {
                    nextToken();
                }
                int offset = t.currentTokenStartOffset;
                LocalVariableBinding v = readVariableBinding(SequenceType.ANY_SEQUENCE);
                // '$k := E' first adds a let clause that binds $k and declares it, so the lookup
                // below finds that new binding and groups by it.
                if (t.currentToken == Token.COLON_EQUALS)
                {
                    nextToken();
                    clauses.Add(new LetClause(v, parseExprSingle()));
                    declare(v);
                }
                // The variable grouped is the latest binding of that name in this FLWOR
                // expression. The binding read above supplies only its name.
                LocalVariableBinding before = vars.FindLast(b => b.getVariableQName().Equals(v.getVariableQName()));
                // A name that is bound only outside this FLWOR expression, or not at all, is
                // XQST0094, reported at the start of the grouping spec.
                if (before == null)
                {
                    grumble("The grouping variable $" + v.getVariableQName().getDisplayName() + " is not bound by this FLWOR expression", "XQST0094", offset);
                }
                // Without a collation clause, the static context's default collation is used.
                Saxon.Hej.lib.StringCollator collator = tryKeyword("collation")
                    ? env.getConfiguration().getCollation(readCollationName()) : env.getConfiguration().getCollation(env.getDefaultCollationName());
                // After grouping, the variable holds the group's key, which is an optional atomic
                // value.
                g.addGroupingVariable(before, new LocalVariableBinding(before.getVariableQName(), SequenceType.makeSequenceType(BuiltInAtomicType.ANY_ATOMIC, StaticProperty.ALLOWS_ZERO_OR_ONE)), collator);
                keys.Add(before);
            } while (t.currentToken == Token.COMMA);
            // Walking back from the last binding, seen keeps only the newest binding of each name,
            // because earlier ones are hidden; grouping variables are left out. Example: 'for $x
            // ... let $y as xs:string := ... group by $x' retains $y with the new type xs:string*.
            HashSet<StructuredQName> seen = new HashSet<StructuredQName>();
            for (int i = vars.Count - 1; i >= 0; i--)
            {
                LocalVariableBinding b = vars[i];
                if (seen.Add(b.getVariableQName()) && !keys.Contains(b))
                {
                    g.addRetainedVariable(b, new LocalVariableBinding(b.getVariableQName(), SequenceType.zeroOrMore(b.getRequiredType().getPrimaryType())));
                }
            }
            return g;
        }

        /// <summary>for tumbling|sliding window $w in E start ... (only? end ...)?, declaring the condition variables as it goes.</summary>
        private WindowClause parseWindowClause(Action<LocalVariableBinding> declare)
        {
            // Passes over 'for' and records whether the window is sliding. Anything else that
            // reaches here is tumbling, because the caller only enters on 'tumbling' or 'sliding'.
            nextToken();
            bool sliding = isKeyword("sliding");
            nextToken();
            readKeyword("window");
            LocalVariableBinding w = readVariableBinding(SequenceType.ANY_SEQUENCE);
            readKeyword("in");
            // The binding sequence is parsed before any window variable is declared.
            WindowClause clause = new WindowClause(sliding, w, parseExprSingle());
            readKeyword("start");
            // The start condition's variables are declared before its 'when' is parsed, and they
            // stay in scope for the end condition.
            WindowClause.Condition start = parseWindowVars(declare);
            // A start condition without 'when' holds at every item.
            clause.setStartCondition(start, tryKeyword("when") ? parseExprSingle() : Literal.makeLiteral(BooleanValue.TRUE));
            if (isKeyword("only") || isKeyword("end"))
            {
                // 'only end' and a plain 'end' differ only in the flag passed; both need 'when'.
                bool only = tryKeyword("only");
                readKeyword("end");
                WindowClause.Condition end = parseWindowVars(declare);
                readKeyword("when");
                clause.setEndCondition(end, parseExprSingle(), only);
            }
            else if (sliding)
            {
                // A tumbling window may leave out the end condition; a sliding window may not.
                grumble("A sliding window must have an end condition");
            }
            // The window variable is declared last, so neither condition can refer to it, but the
            // clauses that follow can.
            declare(w);
            return clause;
        }

        /// <summary>The variables of a window condition: $current? (at $pos)? (previous $prev)? (next $next)?</summary>
        private WindowClause.Condition parseWindowVars(Action<LocalVariableBinding> declare)
        {
            // The current-item variable is a bare '$name'; the others follow 'at', 'previous' and
            // 'next', in that fixed order. None of them takes an 'as' type.
            LocalVariableBinding current = t.currentToken == Token.DOLLAR ? readVariableBinding(SequenceType.SINGLE_ITEM, false) : null;
            LocalVariableBinding position = tryKeyword("at") ? readVariableBinding(SequenceType.SINGLE_INTEGER, false) : null;
            LocalVariableBinding previous = tryKeyword("previous") ? readVariableBinding(SequenceType.OPTIONAL_ITEM, false) : null;
            LocalVariableBinding next = tryKeyword("next") ? readVariableBinding(SequenceType.OPTIONAL_ITEM, false) : null;
            foreach (LocalVariableBinding b in new[] { current, position, previous, next })
            {
                declare(b);
            }
            return new WindowClause.Condition(current, position, previous, next);
        }

        /// <summary>some/every $x in E (, $y in E)* satisfies P: nested quantified expressions.</summary>
        protected Expression parseQuantifiedExpression()
        {
            int offset = t.currentTokenStartOffset;
            int op = isKeyword("some") ? QuantifiedExpression.Qualifier.SOME : QuantifiedExpression.Qualifier.EVERY;
            List<Assignation> clauses = new List<Assignation>();
            do
            {
                nextToken();
                int clauseOffset = t.currentTokenStartOffset;
                readToken(Token.DOLLAR);
                QuantifiedExpression q = new QuantifiedExpression();
                q.setOperator(op);
                q.setVariableQName(makeStructuredQName(readName(), NamespaceUri.NULL));
                if (tryKeyword("as"))
                {
                    q.setRequiredType(parseSequenceType());
                }
                readKeyword("in");
                q.setSequence(parseExprSingle());
                setLocation(q, clauseOffset);
                // Declared after its sequence has been parsed, as in for clauses; the following
                // clauses and the satisfies expression can see it.
                declareRangeVariable(q);
                clauses.Add(q);
            } while (t.currentToken == Token.COMMA);
            return finishRangeClauses(clauses, "satisfies", offset);
        }

        /// <summary>if (E) then A else B; in XPath 4.0 the else branch may be left out, and a braced form is allowed.</summary>
        protected Expression parseIfExpression()
        {
            int offset = t.currentTokenStartOffset;
            nextToken();
            readToken(Token.LPAREN);
            Expression condition = parseExpression();
            readToken(Token.RPAREN);
            Expression thenExp, elseExp;
            // At XPath 4.0, a '{' after the condition selects the braced form. Its else branch may
            // be braced or be any ExprSingle, such as another if.
            if (isAllowXPath40Syntax() && t.currentToken == Token.LCURLY)
            {
                thenExp = parseEnclosedExpression();
                elseExp = tryKeyword("else") ? (t.currentToken == Token.LCURLY ? parseEnclosedExpression() : parseExprSingle()) : Literal.makeEmptySequence();
            }
            else
            {
                readKeyword("then");
                thenExp = parseExprSingle();
                // Without braces, XPath 4.0 lets 'else' be left out; the missing branch is the
                // empty sequence.
                if (isAllowXPath40Syntax() && !isKeyword("else"))
                {
                    elseExp = Literal.makeEmptySequence();
                }
                else
                {
                    readKeyword("else");
                    elseExp = parseExprSingle();
                }
            }
            // The second condition is a constant true, so the else branch acts as the otherwise
            // case of the Choose.
            Expression choose = new Choose(new[] { condition, Literal.makeLiteral(BooleanValue.TRUE) }, new[] { thenExp, elseExp });
            setLocation(choose, offset);
            return makeTracer(choose, null);
        }

        /// <summary>{ Expr? }: an empty pair of braces is the empty sequence.</summary>
        protected Expression parseEnclosedExpression()
        {
            readToken(Token.LCURLY);
            Expression exp = t.currentToken == Token.RCURLY ? Literal.makeEmptySequence() : parseExpression();
            readToken(Token.RCURLY);
            return exp;
        }

        // ---- binary operators ----

        private const int OR_PRECEDENCE = 4;

        /// <summary>The precedence of a binary operator token, or -1 if the token is not one.</summary>
        protected virtual int operatorPrecedence(Token op)
        {
            // Higher numbers bind tighter. Example: 'a or b and c = d + e * f' groups as a or (b
            // and (c = (d + (e * f)))).
            if (op == Token.OR) return 4;
            if (op == Token.AND) return 5;
            if (op == Token.EQUALS || op == Token.NE || op == Token.LT || op == Token.LE || op == Token.GT || op == Token.GE
                || op == Token.FEQ || op == Token.FNE || op == Token.FLT || op == Token.FLE || op == Token.FGT || op == Token.FGE
                || op == Token.IS || op == Token.PRECEDES || op == Token.FOLLOWS) return 6;
            if (op == Token.CONCAT) return 8;
            if (op == Token.TO) return 9;
            if (op == Token.PLUS || op == Token.MINUS) return 10;
            if (op == Token.STAR || op == Token.DIV || op == Token.IDIV || op == Token.MOD) return 11;
            // 'union' and '|' are the same operator.
            if (op == Token.UNION || op == Token.VBAR) return 12;
            if (op == Token.INTERSECT || op == Token.EXCEPT) return 13;
            return -1;
        }

        /// <summary>Parse operators of at least the given precedence following an already parsed left operand.</summary>
        private Expression parseBinaryExpression(Expression lhs, int minPrecedence)
        {
            while (true)
            {
                Token op = t.currentToken;
                // A token that is not a binary operator has precedence -1, which is below every
                // minimum, so it ends the loop.
                int prec = operatorPrecedence(op);
                if (prec < minPrecedence)
                {
                    return lhs;
                }
                int opOffset = t.currentTokenStartOffset;
                nextToken();
                Expression rhs = parseTypeExpression();
                // Operators that bind tighter than this one are folded into the right operand
                // first. Example: in 1 + 2 * 3, '*' (11) outranks '+' (10), so the right operand
                // becomes 2 * 3. An operator of equal precedence is not taken here, so 1 - 2 - 3
                // groups as (1 - 2) - 3.
                while (operatorPrecedence(t.currentToken) > prec)
                {
                    rhs = parseBinaryExpression(rhs, prec + 1);
                }
                lhs = makeBinaryExpression(lhs, op, rhs);
                setLocation(lhs, opOffset);
                // Comparisons and range expressions do not chain. After 'a = b', another
                // comparison, or another 'to' after 'a to b', is a syntax error.
                if ((prec == 6 || prec == 9) && operatorPrecedence(t.currentToken) == prec)
                {
                    grumble("A comparison or range expression cannot be an operand of another (use parentheses)");
                }
            }
        }

        /// <summary>The expression for a binary operator applied to two operands.</summary>
        protected virtual Expression makeBinaryExpression(Expression lhs, Token op, Expression rhs)
        {
            if (op == Token.OR) return new OrExpression(lhs, rhs);
            if (op == Token.AND) return new AndExpression(lhs, rhs);
            if (op == Token.TO) return new RangeExpression(lhs, rhs);
            // '||' is a call on fn:concat with the two operands.
            if (op == Token.CONCAT) return systemCall("concat", lhs, rhs);
            if (op == Token.IS) return new IdentityComparison(lhs, OperatorSymbol.IS, rhs);
            if (op == Token.PRECEDES) return new IdentityComparison(lhs, OperatorSymbol.PRECEDES, rhs);
            if (op == Token.FOLLOWS) return new IdentityComparison(lhs, OperatorSymbol.FOLLOWS, rhs);
            if (op == Token.UNION || op == Token.VBAR) return new VennExpression(lhs, OperatorSymbol.UNION, rhs);
            if (op == Token.INTERSECT) return new VennExpression(lhs, OperatorSymbol.INTERSECT, rhs);
            if (op == Token.EXCEPT) return new VennExpression(lhs, OperatorSymbol.EXCEPT, rhs);
            if (op == Token.PLUS) return arithmetic(lhs, OperatorSymbol.PLUS, rhs);
            if (op == Token.MINUS) return arithmetic(lhs, OperatorSymbol.MINUS, rhs);
            if (op == Token.STAR) return arithmetic(lhs, OperatorSymbol.MULT, rhs);
            if (op == Token.DIV) return arithmetic(lhs, OperatorSymbol.DIV, rhs);
            if (op == Token.IDIV) return arithmetic(lhs, OperatorSymbol.IDIV, rhs);
            if (op == Token.MOD) return arithmetic(lhs, OperatorSymbol.MOD, rhs);
            // Only comparison tokens remain here. The value comparison tokens make a
            // ValueComparison; the rest make general comparisons, which follow the XPath 1.0 rules
            // in backwards compatible mode.
            OperatorSymbol sym = comparisonOperator(op);
            if (op == Token.FEQ || op == Token.FNE || op == Token.FLT || op == Token.FLE || op == Token.FGT || op == Token.FGE)
            {
                return new ValueComparison(lhs, sym, rhs);
            }
            return env.isInBackwardsCompatibleMode() ? new GeneralComparison10(lhs, sym, rhs) : (Expression)new GeneralComparison20(lhs, sym, rhs);
        }

        /// <summary>An arithmetic expression, by the XPath 1.0 rules in backwards compatible mode.</summary>
        private Expression arithmetic(Expression lhs, OperatorSymbol op, Expression rhs) =>
            env.isInBackwardsCompatibleMode() ? new ArithmeticExpression10(lhs, op, rhs) : new ArithmeticExpression(lhs, op, rhs);

        private static OperatorSymbol comparisonOperator(Token op)
        {
            // This is called only with a comparison token, because makeBinaryExpression returns
            // first for every other operator; the final case therefore stands for FGE.
            if (op == Token.EQUALS) return OperatorSymbol.EQUALS;
            if (op == Token.NE) return OperatorSymbol.NE;
            if (op == Token.LT) return OperatorSymbol.LT;
            if (op == Token.LE) return OperatorSymbol.LE;
            if (op == Token.GT) return OperatorSymbol.GT;
            if (op == Token.GE) return OperatorSymbol.GE;
            if (op == Token.FEQ) return OperatorSymbol.FEQ;
            if (op == Token.FNE) return OperatorSymbol.FNE;
            if (op == Token.FLT) return OperatorSymbol.FLT;
            if (op == Token.FLE) return OperatorSymbol.FLE;
            if (op == Token.FGT) return OperatorSymbol.FGT;
            return OperatorSymbol.FGE;
        }

        /// <summary>A call on a built-in fn: function, used for operators defined by one (|| is concat).</summary>
        protected Expression systemCall(string localName, params Expression[] args)
        {
            Expression call = SystemFunction.makeCall(localName, env.makeRetainedStaticContext(), args);
            // grumble throws, so call is never null after this check.
            if (call == null)
            {
                grumble("No function fn:" + localName + "#" + args.Length, "XPST0017");
            }
            return call;
        }

        // ---- instance of, treat as, castable as, cast as, arrows, unary operators ----

        /// <summary>InstanceofExpr, with the TreatExpr, CastableExpr, CastExpr, ArrowExpr and UnaryExpr below it.</summary>
        private Expression parseTypeExpression()
        {
            int offset = t.currentTokenStartOffset;
            Expression exp = parseUnaryExpression();
            // Each form is accepted at most once, in this order, innermost first: 'E cast as T
            // instance of U' is (E cast as T) instance of U.
            if (isKeywordPair("cast", "as"))
            {
                nextToken();
                nextToken();
                exp = makeCast(exp, false);
                setLocation(exp, offset);
            }
            if (isKeywordPair("castable", "as"))
            {
                nextToken();
                nextToken();
                exp = makeCast(exp, true);
                setLocation(exp, offset);
            }
            if (isKeywordPair("treat", "as"))
            {
                nextToken();
                nextToken();
                SequenceType type = parseSequenceType();
                // treat as checks the item type and then the cardinality; both checks fail with
                // XPDY0050.
                Supplier<RoleDiagnostic> role = () => new RoleDiagnostic(RoleDiagnostic.TYPE_OP, "treat as", 0, "XPDY0050");
                exp = CardinalityChecker.makeCardinalityChecker(new ItemChecker(exp, type.getPrimaryType(), role), type.getCardinality(), role);
                setLocation(exp, offset);
            }
            if (isKeywordPair("instance", "of"))
            {
                nextToken();
                nextToken();
                exp = new InstanceOfExpression(exp, parseSequenceType());
                setLocation(exp, offset);
            }
            return exp;
        }

        /// <summary>The built-in type, or the type of the imported schema, with this name; null if there is none.</summary>
        protected SchemaType schemaType(StructuredQName qName) => qName.hasURI(NamespaceUri.SCHEMA)
            ? BuiltInType.getSchemaType(StandardNames.getFingerprint(NamespaceUri.SCHEMA, qName.getLocalPart())) : env.getImportedSchema()?.getSchemaType(qName);

        /// <summary>cast as / castable as a SingleType: an atomic type name, optionally followed by "?".</summary>
        private Expression makeCast(Expression operand, bool castable)
        {
            // The type name is read without moving on, so that an error points at the name.
            string name = readNameNoAdvance();
            // Unprefixed type names take the default element namespace.
            StructuredQName qName = makeStructuredQName(name, env.getDefaultElementNamespace());
            SchemaType type = schemaType(qName);
            // The abstract types anyAtomicType, NOTATION and anySimpleType are rejected with
            // XPST0080 before the general check below.
            if (type != null && (type == BuiltInAtomicType.ANY_ATOMIC || type == BuiltInAtomicType.NOTATION || type == AnySimpleType.INSTANCE))
            {
                grumble("Cannot cast to the abstract type " + name, "XPST0080");
            }
            // An unknown type (null) or a non-atomic one is XPST0051.
            if (!(type is AtomicType atomic))
            {
                grumble("Unknown atomic type " + name + " as the target of a cast", "XPST0051");
                return null;
            }
            nextToken();
            bool allowEmpty = false;
            // A '?' after the type lets an empty operand through.
            if (t.currentToken == Token.QMARK)
            {
                allowEmpty = true;
                nextToken();
            }
            return castable ? new CastableExpression(operand, atomic, allowEmpty) : (Expression)new CastExpression(operand, atomic, allowEmpty);
        }

        private string readNameNoAdvance()
        {
            // Unlike readName, this leaves the current token in place and does not read operator
            // words as names.
            if (!(t.currentToken is Token.NameToken n))
            {
                grumble("expected a type name, found " + currentTokenDisplay());
                return null;
            }
            return n.getValue();
        }

        /// <summary>ArrowExpr: a UnaryExpr followed by any number of "=> f(args)".</summary>
        private Expression parseUnaryExpression()
        {
            int offset = t.currentTokenStartOffset;
            // Arrows apply to the signed operand: '-$x => f()' calls f(-$x).
            Expression exp = parseSignedExpression();
            // Arrows chain left to right: 'a => f() => g()' is g(f(a)).
            while (t.currentToken == Token.ARROW)
            {
                nextToken();
                exp = parseArrowTarget(exp);
                setLocation(exp, offset);
            }
            return exp;
        }

        /// <summary>UnaryExpr: a ValueExpr preceded by any number of "-" and "+" signs.</summary>
        private Expression parseSignedExpression()
        {
            int offset = t.currentTokenStartOffset;
            if (t.currentToken != Token.MINUS && t.currentToken != Token.PLUS)
            {
                return parseSimpleMappingExpression();
            }
            bool negate = t.currentToken == Token.MINUS;
            nextToken();
            // Signs nest through recursion: '--3' is a negation of a negation.
            Expression operand = parseSignedExpression();
            // A unary plus becomes 0 + operand, so the operand still goes through numeric
            // arithmetic instead of passing unchanged.
            Expression exp = negate ? new NegateExpression(operand) : arithmetic(Literal.makeLiteral(Int64Value.ZERO), OperatorSymbol.PLUS, operand);
            setLocation(exp, offset);
            return exp;
        }

        /// <summary>The part after "=>": a function name, variable reference or parenthesized expression, then an argument list.</summary>
        private Expression parseArrowTarget(Expression first)
        {
            int offset = t.currentTokenStartOffset;
            if (t.currentToken is Token.NameToken n)
            {
                nextToken();
                // A name makes a static call with the left operand as its first argument; a
                // variable or a parenthesized expression makes a dynamic call.
                return parseFunctionCall(n.getValue(), first, offset);
            }
            Expression target;
            if (t.currentToken == Token.DOLLAR)
            {
                target = parseVariableReference();
            }
            else if (t.currentToken == Token.LPAREN)
            {
                nextToken();
                target = parseExpression();
                readToken(Token.RPAREN);
            }
            else
            {
                grumble("Unexpected " + currentTokenDisplay() + " after '=>'");
                return null;
            }
            return parseDynamicCall(target, first);
        }

        /// <summary>SimpleMapExpr: path expressions separated by "!".</summary>
        private Expression parseSimpleMappingExpression()
        {
            int offset = t.currentTokenStartOffset;
            Expression exp = parsePathExpression();
            while (t.currentToken == Token.BANG)
            {
                nextToken();
                Expression next = parsePathExpression();
                // Left-associative: 'a ! b ! c' is (a ! b) ! c.
                exp = new ForEach(exp, next);
                setLocation(exp, offset);
            }
            return exp;
        }

        // ---- paths and steps ----

        /// <summary>PathExpr: "/" RelativePath?, "//" RelativePath, or a RelativePath.</summary>
        protected virtual Expression parsePathExpression()
        {
            int offset = t.currentTokenStartOffset;
            if (t.currentToken == Token.SLASH)
            {
                nextToken();
                Expression root = new RootExpression();
                setLocation(root, offset);
                // '/' is followed by a relative path only when the next token can start one; '/'
                // followed by ')' or ',' is the root alone.
                if (!startsRelativePath())
                {
                    return root;
                }
                Expression path = ExpressionTool.makePathExpression(root, parseRelativePath());
                setLocation(path, offset);
                return path;
            }
            if (t.currentToken == Token.SLASH_SLASH)
            {
                nextToken();
                Expression root = new RootExpression();
                setLocation(root, offset);
                // '//' must be followed by a relative path, and becomes root /
                // descendant-or-self::node() / path.
                Expression path = new SlashExpression(root, descendantStep(parseRelativePath()));
                setLocation(path, offset);
                return path;
            }
            return parseRelativePath();
        }

        /// <summary>descendant-or-self::node()/step, as "//" abbreviates.</summary>
        private Expression descendantStep(Expression step)
        {
            // A null node test matches any node, as node() does.
            Expression axis = new AxisExpression(AxisInfo.DESCENDANT_OR_SELF, null);
            ExpressionTool.copyLocationInfo(step, axis);
            Expression path = new SlashExpression(axis, step);
            ExpressionTool.copyLocationInfo(step, path);
            return path;
        }

        /// <summary>True if the current token can begin a relative path (so "/" is not the whole path).</summary>
        private bool startsRelativePath()
        {
            Token tok = t.currentToken;
            return tok is Token.NameToken || tok is Token.Wildcard || tok is Token.StringLiteral || tok is Token.NumericLiteral
                || tok == Token.STAR || tok == Token.AT || tok == Token.DOT || tok == Token.DOT_DOT || tok == Token.DOLLAR
                || tok == Token.LPAREN || tok == Token.LSQB || tok == Token.QMARK || asName(tok) is Token.NameToken;
        }

        /// <summary>RelativePathExpr: steps separated by "/" or "//".</summary>
        protected internal virtual Expression parseRelativePath()
        {
            int offset = t.currentTokenStartOffset;
            Expression exp = parseStepExpression(false);
            while (t.currentToken == Token.SLASH || t.currentToken == Token.SLASH_SLASH)
            {
                bool descendant = t.currentToken == Token.SLASH_SLASH;
                nextToken();
                Expression step = parseStepExpression(false);
                // '//' inserts a descendant-or-self::node() step before the next step; '/' joins
                // the steps directly.
                exp = descendant ? new SlashExpression(exp, descendantStep(step)) : ExpressionTool.makePathExpression(exp, step);
                setLocation(exp, offset);
            }
            return exp;
        }

        /// <summary>
        /// StepExpr: an axis step with its predicates, or a primary expression followed by predicates,
        /// argument lists and lookups.
        /// </summary>
        protected internal virtual Expression parseStepExpression(bool firstInPattern)
        {
            int offset = t.currentTokenStartOffset;
            Expression exp = parseBasicStep(firstInPattern);
            // Decided once for the whole chain. An axis step takes only predicates; a primary
            // expression also takes argument lists and lookups, in any order. A predicate on an
            // axis step does not change this.
            bool axisStep = exp is AxisExpression;
            while (true)
            {
                if (t.currentToken == Token.LSQB)
                {
                    nextToken();
                    Expression predicate = parseExpression();
                    readToken(Token.RSQB);
                    // Each predicate wraps the expression so far, so in 'a[1][2]' the [2] applies
                    // to the result of a[1].
                    exp = new FilterExpression(exp, predicate);
                }
                else if (!axisStep && t.currentToken == Token.LPAREN)
                {
                    exp = parseDynamicCall(exp, null);
                }
                else if (!axisStep && t.currentToken == Token.QMARK)
                {
                    exp = parseLookup(exp);
                }
                else
                {
                    return exp;
                }
                setLocation(exp, offset);
            }
        }

        /// <summary>An axis step without predicates, or a primary expression.</summary>
        protected virtual Expression parseBasicStep(bool firstInPattern)
        {
            int offset = t.currentTokenStartOffset;
            // An operator word in step position is a name, so a child element called 'div' or 'or'
            // can be selected.
            Token tok = asName(t.currentToken);
            Expression exp;
            if (tok == Token.DOT)
            {
                nextToken();
                exp = new ContextItemExpression();
            }
            else if (tok == Token.DOT_DOT)
            {
                nextToken();
                // '..' is parent::node(); the null test matches any node.
                exp = new AxisExpression(AxisInfo.PARENT, null);
            }
            else if (tok == Token.AT)
            {
                nextToken();
                exp = new AxisExpression(AxisInfo.ATTRIBUTE, parseNodeTest(Type.ATTRIBUTE));
            }
            else if (tok == Token.STAR || tok is Token.Wildcard)
            {
                // A bare '*' or a wildcard is on the child axis and tests elements.
                exp = new AxisExpression(AxisInfo.CHILD, parseNodeTest(Type.ELEMENT));
            }
            else if (tok is Token.NameToken name)
            {
                exp = parseNamedStep(name.getValue(), offset);
            }
            else
            {
                exp = parsePrimaryExpression();
            }
            setLocation(exp, offset);
            return exp;
        }

        /// <summary>A step or primary expression beginning with a name: an axis, a kind test, a call, a constructor, or a name test.</summary>
        private Expression parseNamedStep(string name, int offset)
        {
            Token ahead = t.peekAhead();
            // 'name::' selects an axis. The node test then uses that axis's principal node kind,
            // so '*' on attribute:: means any attribute.
            if (ahead == Token.COLON_COLON)
            {
                // This starting value is only there because C# requires one; an unknown axis name
                // makes grumble throw.
                int axis = AxisInfo.axisName.Length;
                try
                {
                    axis = AxisInfo.getAxisNumber(name);
                }
                catch (XPathException)
                {
                    grumble("Unknown axis name: " + name);
                }
                nextToken();
                nextToken();
                return new AxisExpression(axis, parseNodeTest(AxisInfo.principalNodeType[axis]));
            }
            if (ahead == Token.LPAREN)
            {
                // A kind test used as a step chooses the axis from its kind: attribute() uses the
                // attribute axis, namespace-node() the namespace axis, and all others the child
                // axis. node() becomes a null test, which matches any node.
                if (isKindTestName(name))
                {
                    ItemType test = parseItemType();
                    int axis = test.getPrimitiveType() == Type.ATTRIBUTE ? AxisInfo.ATTRIBUTE
                        : test.getPrimitiveType() == Type.NAMESPACE ? AxisInfo.NAMESPACE : AxisInfo.CHILD;
                    return new AxisExpression(axis, name == "node" ? null : (NodeTest)test);
                }
                // 'function(' always begins an inline function; 'fn(' does so only at XPath 4.0
                // and is an ordinary name before that.
                if (name == "function" || (name == "fn" && isAllowXPath40Syntax()))
                {
                    return parseInlineFunction();
                }
                // This is checked after kind tests and inline functions, so only the remaining
                // reserved names, such as 'map(' or 'switch(', are rejected as calls.
                if (isReservedFunctionName(name))
                {
                    grumble("The name " + name + " is reserved and cannot be used as a function name");
                }
                // Passes over the name, leaving '(' for the argument list.
                nextToken();
                return parseFunctionCall(name, null, offset);
            }
            if (ahead == Token.HASH)
            {
                return parseNamedFunctionReference(name);
            }
            // 'map {' and 'array {' are constructors; any other name followed by '{' falls through
            // to a name test.
            if (ahead == Token.LCURLY && (name == "map" || name == "array"))
            {
                nextToken();
                return name == "map" ? parseMapConstructor() : parseCurlyArrayConstructor();
            }
            return new AxisExpression(AxisInfo.CHILD, parseNodeTest(Type.ELEMENT));
        }

        private static bool isKindTestName(string name)
        {
            switch (name)
            {
                case "node": case "text": case "comment": case "processing-instruction": case "element": case "attribute":
                case "document-node": case "namespace-node": case "schema-element": case "schema-attribute":
                    return true;
                default:
                    return false;
            }
        }

        private bool isReservedFunctionName(string name)
        {
            switch (name)
            {
                case "array": case "empty-sequence": case "function": case "if": case "item": case "map": case "switch": case "typeswitch":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A node test for an axis whose principal node kind is given: a name, a wildcard, or a kind test.
        /// Unprefixed element names are resolved as the static context's matching policy says.
        /// </summary>
        protected internal NodeTest parseNodeTest(int principalNodeKind)
        {
            Token tok = asName(t.currentToken);
            Configuration config = env.getConfiguration();
            if (tok == Token.STAR)
            {
                nextToken();
                // '*' alone matches every node of the principal kind.
                return NodeKindType.of(principalNodeKind);
            }
            if (tok is Token.Wildcard w)
            {
                nextToken();
                string s = w.getValue();
                if (s.StartsWith("*:"))
                {
                    // '*:local' matches that local name in any namespace.
                    return new NamedXNodeType(principalNodeKind, new LocalQNameTest(s.Substring(2)), config);
                }
                // The wildcard is either 'Q{uri}*' or 'prefix:*'. Example: 'Q{u}*' gives the URI
                // 'u', with two characters cut from each end; 'p:*' gives the prefix 'p'.
                NamespaceUri uri = s.StartsWith("Q{") ? NamespaceUri.of(s.Substring(2, s.Length - 4))
                    : env.getNamespaceResolver().getURIForPrefix(s.Substring(0, s.Length - 2), false);
                if (uri == null)
                {
                    grumble("Namespace prefix " + s.Substring(0, s.Length - 2) + " has not been declared", "XPST0081");
                }
                return new NamedXNodeType(principalNodeKind, new NamespaceQNameTest(uri), config);
            }
            if (!(tok is Token.NameToken n))
            {
                grumble("Expected a node test, found " + currentTokenDisplay());
                return null;
            }
            // A name followed by '(' must be a kind test; any other call is not a node test.
            if (t.peekAhead() == Token.LPAREN)
            {
                if (!isKindTestName(n.getValue()))
                {
                    grumble("Expected a node test, found a call on " + n.getValue() + "()");
                }
                ItemType test = parseItemType();
                return n.getValue() == "node" ? null : (NodeTest)test;
            }
            nextToken();
            string lexical = n.getValue();
            // Only unprefixed element names that are not EQNames go through the matching policy;
            // attribute and other names never do.
            if (principalNodeKind == Type.ELEMENT && lexical.IndexOf(':') < 0 && !lexical.StartsWith("Q{"))
            {
                UnprefixedElementMatchingPolicy policy = env.getUnprefixedElementMatchingPolicy();
                // ANY_NAMESPACE matches the local name in every namespace.
                if (policy == UnprefixedElementMatchingPolicy.ANY_NAMESPACE)
                {
                    return new NamedXNodeType(Type.ELEMENT, new LocalQNameTest(lexical), config);
                }
                NamespaceUri defaultNS = env.getDefaultElementNamespace();
                // When a default namespace is set, DEFAULT_NAMESPACE_OR_NONE matches either that
                // namespace or no namespace. Without one, it gives the same test as the plain
                // lookup below.
                if (policy == UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE_OR_NONE && !defaultNS.Equals(NamespaceUri.NULL))
                {
                    return new NamedXNodeType(Type.ELEMENT, new UnionQNameTest(new List<QNameTest> {
                        new SpecificQNameTest(new StructuredQName("", defaultNS, lexical), config.getNamePool()),
                        new SpecificQNameTest(new StructuredQName("", NamespaceUri.NULL, lexical), config.getNamePool()) }), config);
                }
            }
            // Unprefixed element names take the default element namespace; other kinds take no
            // namespace.
            StructuredQName qName = makeStructuredQName(lexical, principalNodeKind == Type.ELEMENT ? env.getDefaultElementNamespace() : NamespaceUri.NULL);
            return NamedXNodeType.make(principalNodeKind, qName.getNamespaceUri(), qName.getLocalPart(), config);
        }

        // ---- primary expressions ----

        /// <summary>PrimaryExpr: a literal, variable reference, parenthesized expression, array constructor or unary lookup.</summary>
        protected virtual Expression parsePrimaryExpression()
        {
            int offset = t.currentTokenStartOffset;
            Token tok = t.currentToken;
            Expression exp;
            if (tok is Token.StringLiteral s)
            {
                // Checked before moving on, so that a bad character is reported at the literal.
                checkCharacters(s.getValue());
                nextToken();
                exp = new StringLiteral(s.getValue());
            }
            else if (tok is Token.NumericLiteral num)
            {
                nextToken();
                exp = Literal.makeLiteral(num.getValue());
            }
            else if (tok == Token.DOLLAR)
            {
                exp = parseVariableReference();
            }
            else if (tok == Token.LPAREN)
            {
                nextToken();
                // '()' is the empty sequence.
                if (t.currentToken == Token.RPAREN)
                {
                    nextToken();
                    exp = Literal.makeEmptySequence();
                }
                else
                {
                    exp = parseExpression();
                    readToken(Token.RPAREN);
                }
            }
            else if (tok == Token.LSQB)
            {
                nextToken();
                List<Expression> members = new List<Expression>();
                // Each member is one ExprSingle, so '[1, (2, 3)]' has two members, and the second
                // is a sequence.
                while (t.currentToken != Token.RSQB)
                {
                    members.Add(parseExprSingle());
                    if (t.currentToken != Token.RSQB)
                    {
                        readToken(Token.COMMA);
                    }
                }
                nextToken();
                exp = new SquareArrayConstructor(members);
            }
            else if (tok == Token.QMARK)
            {
                // A '?' at the start is a unary lookup on the context item.
                exp = parseLookup(new ContextItemExpression());
            }
            else
            {
                grumble("Unexpected token " + currentTokenDisplay() + " at start of expression");
                return null;
            }
            setLocation(exp, offset);
            return exp;
        }

        /// <summary>Check that a string literal holds only characters allowed in XML.</summary>
        private void checkCharacters(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                // A surrogate pair is checked as one code point, and i is moved past its low half.
                // Example: the pair for U+1F600 is tested as 0x1F600.
                int c = char.IsSurrogatePair(s, i) ? char.ConvertToUtf32(s, i++) : s[i];
                // With no checker set, no character is rejected.
                if (charChecker != null && !charChecker.test(c))
                {
                    grumble("Invalid XML character x" + c.ToString("X") + " in string literal");
                }
            }
        }

        /// <summary>$name: a reference to a range variable in scope, or to one the static context declares.</summary>
        protected Expression parseVariableReference()
        {
            int offset = t.currentTokenStartOffset;
            nextToken();
            Expression exp;
            // The name is read without moving on so that a binding error is reported at the name;
            // it is passed over only once bound.
            string name = readNameNoAdvance();
            // Variable names never take a default namespace.
            StructuredQName qName = makeStructuredQName(name, NamespaceUri.NULL);
            try
            {
                exp = bindVariable(qName);
            }
            catch (XPathException e)
            {
                // The binder's error code is kept; XPST0008 is used if it has none.
                grumble(e.Message, e.getErrorCodeQName()?.getLocalPart() ?? "XPST0008");
                return null;
            }
            nextToken();
            setLocation(exp, offset);
            return exp;
        }

        /// <summary>
        /// The arguments of a call, from "(" to ")": each is an ExprSingle, a "?" placeholder (null here), or in
        /// XPath 4.0 a keyword argument "name := ExprSingle" recorded in <paramref name="keywords"/>.
        /// </summary>
        private List<Expression> parseArgumentList(Dictionary<StructuredQName, int> keywords)
        {
            readToken(Token.LPAREN);
            List<Expression> args = new List<Expression>();
            while (t.currentToken != Token.RPAREN)
            {
                // '?' is a placeholder only when it stands alone. Followed by anything else it
                // starts a unary lookup, as in 'f(?name)'.
                if (t.currentToken == Token.QMARK && (t.peekAhead() == Token.COMMA || t.peekAhead() == Token.RPAREN))
                {
                    nextToken();
                    args.Add(null);
                }
                else if (keywords != null && isAllowXPath40Syntax() && t.currentToken is Token.NameToken kw && t.peekAhead() == Token.COLON_EQUALS)
                {
                    // Keyword arguments are read only for static calls (keywords not null) and
                    // only at XPath 4.0. The map records each argument's index in args; keyword
                    // names take no namespace.
                    StructuredQName key = makeStructuredQName(kw.getValue(), NamespaceUri.NULL);
                    if (keywords.ContainsKey(key))
                    {
                        grumble("Keyword argument " + kw.getValue() + " is supplied more than once", "XPST0017");
                    }
                    nextToken();
                    nextToken();
                    keywords[key] = args.Count;
                    args.Add(parseExprSingle());
                }
                else
                {
                    // After a keyword argument has been seen, a positional argument is an error.
                    if (keywords != null && keywords.Count > 0)
                    {
                        grumble("A positional argument cannot follow a keyword argument");
                    }
                    args.Add(parseExprSingle());
                }
                // Arguments are separated by commas; the closing ')' is consumed after the loop.
                if (t.currentToken != Token.RPAREN)
                {
                    readToken(Token.COMMA);
                }
            }
            nextToken();
            return args;
        }

        /// <summary>
        /// A static function call, the name read and the current token "(": bound through the function
        /// library, or made a partial application if an argument is "?". <paramref name="first"/>, if
        /// present, is the left operand of an arrow, put before the other arguments.
        /// </summary>
        protected Expression parseFunctionCall(string name, Expression first, int offset)
        {
            Dictionary<StructuredQName, int> keywords = new Dictionary<StructuredQName, int>();
            List<Expression> args = parseArgumentList(keywords);
            if (first != null)
            {
                // The arrow's left operand becomes argument 0, so each keyword index moves up by
                // one. Example: 'x => f(a, k := b)' gives args [x, a, b], with k at index 2.
                args.Insert(0, first);
                Dictionary<StructuredQName, int> shifted = new Dictionary<StructuredQName, int>();
                foreach (KeyValuePair<StructuredQName, int> k in keywords)
                {
                    shifted[k.Key] = k.Value + 1;
                }
                keywords = shifted;
            }
            // Unprefixed names resolve in the default function namespace. The arity counts every
            // argument, placeholders and keyword arguments included.
            StructuredQName qName = makeStructuredQName(name, env.getDefaultFunctionNamespace());
            SymbolicName.F sn = new SymbolicName.F(qName, args.Count);
            FunctionLibrary lib = env.getFunctionLibrary();
            if (args.Contains(null))
            {
                // A placeholder makes a partial application of the function item with that name
                // and full arity. Keyword arguments together with a placeholder find no item and
                // give XPST0017.
                FunctionItem f = keywords.Count == 0 ? lib.getFunctionItem(sn, env) : null;
                if (f == null)
                {
                    grumble("Cannot find a " + args.Count + "-argument function named " + qName.getEQName() + "()", "XPST0017", offset);
                }
                Expression target = Literal.makeLiteral(f);
                setLocation(target, offset);
                return new PartialApply(target, args.ToArray());
            }
            List<string> reasons = new List<string>();
            // The library gets the keyword map only when there are keyword arguments. reasons
            // collects why candidates were refused, and each reason is added to the error message.
            Expression call = lib.bind(sn, args.ToArray(), keywords.Count == 0 ? null : keywords, env, reasons);
            if (call == null)
            {
                string message = "Cannot find a " + args.Count + "-argument function named " + qName.getEQName() + "()";
                foreach (string r in reasons)
                {
                    message += ". " + r;
                }
                grumble(message, "XPST0017", offset);
            }
            setLocation(call, offset);
            return makeTracer(call, qName);
        }

        /// <summary>A dynamic call (or partial application) of the function that <paramref name="target"/> evaluates to.</summary>
        private Expression parseDynamicCall(Expression target, Expression first)
        {
            // The current token is the '(' of the arguments, so the call is located there.
            int offset = t.currentTokenStartOffset;
            List<Expression> args = parseArgumentList(null);
            if (first != null)
            {
                args.Insert(0, first);
            }
            // A dynamic call has no keyword arguments; a placeholder makes a partial application
            // instead.
            Expression exp = args.Contains(null) ? new PartialApply(target, args.ToArray()) : (Expression)new DynamicFunctionCall(target, args.ToArray());
            setLocation(exp, offset);
            return exp;
        }

        /// <summary>name#arity: the function item found in the function library.</summary>
        private Expression parseNamedFunctionReference(string name)
        {
            int offset = t.currentTokenStartOffset;
            // Passes over the name and '#'.
            nextToken();
            nextToken();
            // The arity must be an integer literal, so 'f#1.0' is rejected.
            if (!(t.currentToken is Token.NumericLiteral n) || !(n.getValue() is IntegerValue arity))
            {
                grumble("The arity after '#' must be an integer, found " + currentTokenDisplay());
                return null;
            }
            nextToken();
            StructuredQName qName = makeStructuredQName(name, env.getDefaultFunctionNamespace());
            FunctionItem f = env.getFunctionLibrary().getFunctionItem(new SymbolicName.F(qName, (int)arity.longValue()), env);
            if (f == null)
            {
                grumble("Function " + qName.getEQName() + "#" + arity + " not found", "XPST0017", offset);
            }
            return Literal.makeLiteral(f);
        }

        /// <summary>
        /// function($p as T, ...) as R { body }: the body is parsed in a scope of its own; variables of the
        /// enclosing expression that it uses are captured, becoming extra parameters bound at creation.
        /// </summary>
        protected Expression parseInlineFunction()
        {
            int offset = t.currentTokenStartOffset;
            nextToken();
            readToken(Token.LPAREN);
            // The scope starts where the parameters will be declared. Everything declared before
            // that index belongs to enclosing levels and has to be captured to be used in the
            // body.
            InlineScope scope = new InlineScope { start = rangeVariables.Count };
            List<UserFunctionParameter> parameters = new List<UserFunctionParameter>();
            while (t.currentToken != Token.RPAREN)
            {
                readToken(Token.DOLLAR);
                UserFunctionParameter p = new UserFunctionParameter();
                p.setVariableQName(makeStructuredQName(readName(), NamespaceUri.NULL));
                // Two parameters with the same name are XQST0039; each new name is checked against
                // those read so far.
                foreach (UserFunctionParameter q in parameters)
                {
                    if (q.getVariableQName().Equals(p.getVariableQName()))
                    {
                        grumble("Duplicate parameter name $" + q.getVariableName(), "XQST0039");
                    }
                }
                p.setRequiredType(tryKeyword("as") ? parseSequenceType() : SequenceType.ANY_SEQUENCE);
                parameters.Add(p);
                if (t.currentToken != Token.RPAREN)
                {
                    readToken(Token.COMMA);
                }
            }
            nextToken();
            SequenceType resultType = tryKeyword("as") ? parseSequenceType() : SequenceType.ANY_SEQUENCE;
            // The scope is pushed only after the parameter and result types are read, and before
            // the parameters are declared, so the parameters are local to the body.
            inlineScopes.Add(scope);
            foreach (UserFunctionParameter p in parameters)
            {
                declareRangeVariable(p);
            }
            Expression body = parseEnclosedExpression();
            // Popping the scope and cutting rangeVariables back to its start drops the parameters
            // and anything else the body declared, which restores the enclosing scope exactly.
            inlineScopes.RemoveAt(inlineScopes.Count - 1);
            rangeVariables.RemoveRange(scope.start, rangeVariables.Count - scope.start);
            // Captured variables come after the declared parameters, so slots 0 to n-1 hold the
            // arguments of a call and the rest hold captured values. Example: function($a) { $a +
            // $x }, with $x from outside, puts $a in slot 0 and $x in slot 1.
            parameters.AddRange(scope.captured);
            for (int i = 0; i < parameters.Count; i++)
            {
                parameters[i].setSlotNumber(i);
            }
            UserFunction function = new UserFunction();
            function.setParameterDefinitions(parameters.ToArray());
            function.setResultType(resultType);
            function.setBody(body);
            setLocation(body, offset);
            // capturedFrom holds the expressions in the enclosing level, in the order of the
            // captured parameters; their values are bound when the function item is created.
            Expression exp = new InlineFunction(function, scope.capturedFrom.ToArray());
            setLocation(exp, offset);
            return exp;
        }

        /// <summary>map { key : value, ... }, the current token being "{".</summary>
        private Expression parseMapConstructor()
        {
            readToken(Token.LCURLY);
            List<Expression> keys = new List<Expression>(), values = new List<Expression>();
            while (t.currentToken != Token.RCURLY)
            {
                keys.Add(parseExprSingle());
                // Each entry is key ':' value, and each side is one ExprSingle.
                readToken(Token.COLON);
                values.Add(parseExprSingle());
                if (t.currentToken != Token.RCURLY)
                {
                    readToken(Token.COMMA);
                }
            }
            nextToken();
            return new MapConstructor(keys.ToArray(), values.ToArray());
        }

        /// <summary>array { Expr? }, the current token being "{": each item becomes a member.</summary>
        private Expression parseCurlyArrayConstructor()
        {
            return new CurlyArrayConstructor(parseEnclosedExpression());
        }

        /// <summary>
        /// A lookup after <paramref name="lhs"/>, the current token being "?": a key that is an NCName, an
        /// integer, a parenthesized expression, "*", or in XPath 4.0 a string literal or variable reference.
        /// </summary>
        private Expression parseLookup(Expression lhs)
        {
            int offset = t.currentTokenStartOffset;
            nextToken();
            Token tok = asName(t.currentToken);
            Expression key;
            // '?*' is built by the parser extension, which is told whether XPath 4.0 is allowed.
            if (tok == Token.STAR)
            {
                nextToken();
                Expression all = parserExtension.lookupStar(lhs, null, isAllowXPath40Syntax());
                setLocation(all, offset);
                return all;
            }
            // A name key must be an NCName; a prefixed name is not accepted as a key.
            if (tok is Token.NameToken n && NameChecker.isValidNCName(n.getValue()))
            {
                nextToken();
                key = new StringLiteral(n.getValue());
            }
            else if (tok is Token.NumericLiteral num && num.getValue() is IntegerValue)
            {
                // Only integer literals are keys, so '?1.5' is an error.
                nextToken();
                key = Literal.makeLiteral(num.getValue());
            }
            else if (tok == Token.LPAREN)
            {
                nextToken();
                // '?()' looks up an empty sequence of keys.
                key = t.currentToken == Token.RPAREN ? Literal.makeEmptySequence() : parseExpression();
                readToken(Token.RPAREN);
            }
            else if (isAllowXPath40Syntax() && tok is Token.StringLiteral s)
            {
                // String literal and variable keys are accepted only at XPath 4.0.
                nextToken();
                key = new StringLiteral(s.getValue());
            }
            else if (isAllowXPath40Syntax() && tok == Token.DOLLAR)
            {
                key = parseVariableReference();
            }
            else
            {
                grumble("Unexpected " + currentTokenDisplay() + " after '?'");
                return null;
            }
            Expression lookup = new LookupExpression(lhs, key);
            setLocation(lookup, offset);
            return lookup;
        }

        // ---- sequence types and item types ----

        /// <summary>SequenceType: empty-sequence(), or an item type with an optional occurrence indicator.</summary>
        public SequenceType parseSequenceType()
        {
            if (isKeyword("empty-sequence") && t.peekAhead() == Token.LPAREN)
            {
                nextToken();
                nextToken();
                readToken(Token.RPAREN);
                return SequenceType.makeSequenceType(ErrorType.getInstance(), StaticProperty.EMPTY);
            }
            ItemType type = parseItemType();
            int card = StaticProperty.EXACTLY_ONE;
            // The occurrence indicator is consumed only if present; without one, the type means
            // exactly one.
            if (t.currentToken == Token.QMARK)
            {
                card = StaticProperty.ALLOWS_ZERO_OR_ONE;
            }
            else if (t.currentToken == Token.STAR)
            {
                card = StaticProperty.ALLOWS_ZERO_OR_MORE;
            }
            else if (t.currentToken == Token.PLUS)
            {
                card = StaticProperty.ALLOWS_ONE_OR_MORE;
            }
            if (card != StaticProperty.EXACTLY_ONE)
            {
                nextToken();
            }
            return SequenceType.makeSequenceType(type, card);
        }

        /// <summary>ItemType: item(), a kind test, a function, map or array test, a parenthesized item type, or an atomic type name.</summary>
        public ItemType parseItemType()
        {
            if (t.currentToken == Token.LPAREN)
            {
                nextToken();
                ItemType inner = parseItemType();
                readToken(Token.RPAREN);
                return inner;
            }
            string name = readNameNoAdvance();
            // A name that is not followed by '(' is a type name.
            if (t.peekAhead() != Token.LPAREN)
            {
                nextToken();
                StructuredQName qName = makeStructuredQName(name, env.getDefaultElementNamespace());
                // Outside the xs namespace, the name is looked up as a type alias, then in the
                // imported schema, then, in the fn namespace only, as a built-in record type. In
                // xs, 'numeric' is the numeric union type and any other name is a built-in type.
                ItemType atomic = !qName.getNamespaceUri().Equals(NamespaceUri.SCHEMA) ? env.getPackageData()?.obtainTypeAliasManager().getItemType(qName) ?? env.getImportedSchema()?.getSchemaType(qName) as ItemType
                        ?? (qName.hasURI(NamespaceUri.FN) ? env.getConfiguration().getBuiltInRecordType(qName.getLocalPart()) : null)
                    : qName.getLocalPart() == "numeric" ? NumericType.getInstance()
                    : BuiltInAtomicType.getSchemaType(StandardNames.getFingerprint(NamespaceUri.SCHEMA, qName.getLocalPart()));
                if (atomic == null)
                {
                    grumble("Unknown atomic type " + name, "XPST0051");
                }
                return atomic;
            }
            // Passes over the name and '('. Each case below leaves the current token at ')', which
            // is read at the end.
            nextToken();
            nextToken();
            ItemType result;
            switch (name)
            {
                case "item":
                    result = AnyItemType.INSTANCE;
                    break;
                case "node":
                    result = AnyXNodeType.getInstance();
                    break;
                case "text":
                    result = NodeKindType.TEXT;
                    break;
                case "comment":
                    result = NodeKindType.COMMENT;
                    break;
                case "namespace-node":
                    result = NodeKindType.NAMESPACE;
                    break;
                case "processing-instruction":
                    result = NodeKindType.PROCESSING_INSTRUCTION;
                    if (t.currentToken != Token.RPAREN)
                    {
                        // The target may be written as a name or as a string. A string is trimmed
                        // first, and either way it must be an NCName (XPTY0004).
                        string target = t.currentToken is Token.StringLiteral s ? Whitespace.trim(s.getValue()) : readNameNoAdvance();
                        if (!NameChecker.isValidNCName(target))
                        {
                            grumble("Invalid processing instruction name " + target, "XPTY0004");
                        }
                        nextToken();
                        result = NamedXNodeType.make(Type.PROCESSING_INSTRUCTION, NamespaceUri.NULL, target, env.getConfiguration());
                    }
                    break;
                case "element":
                case "attribute":
                    result = parseElementOrAttributeTest(name == "element" ? Type.ELEMENT : Type.ATTRIBUTE);
                    break;
                case "schema-element":
                case "schema-attribute":
                    {
                        bool elem = name == "schema-element";
                        string declName = readNameNoAdvance();
                        StructuredQName declQName = makeStructuredQName(declName, elem ? env.getDefaultElementNamespace() : NamespaceUri.NULL);
                        // A declaration name with no declaration in the imported schema is
                        // XPST0008.
                        int fp = env.getConfiguration().getNamePool().allocateFingerprint(declQName.getNamespaceUri(), declQName.getLocalPart());
                        try
                        {
                            result = elem ? env.getImportedSchema().makeSchemaElementTest(fp) : env.getImportedSchema().makeSchemaAttributeTest(fp);
                        }
                        catch (SchemaException)
                        {
                            grumble("No schema declaration is available for " + name + "(" + declName + ")", "XPST0008");
                            return null;
                        }
                        nextToken();
                        break;
                    }
                case "document-node":
                    result = NodeKindType.DOCUMENT;
                    if (t.currentToken != Token.RPAREN)
                    {
                        ItemType content = parseItemType();
                        // The content must be an element test, such as element(...) or
                        // schema-element(...).
                        if (!(content is XNodeType x) || content.getPrimitiveType() != Type.ELEMENT)
                        {
                            grumble("document-node() may contain only an element test");
                            return null;
                        }
                        result = new DocumentNodeType(x);
                    }
                    break;
                case "function":
                case "fn":
                    // parseFunctionTest reads the closing ')' itself, so this case returns
                    // directly.
                    return parseFunctionTest();
                case "map":
                    result = MapType.ANY_MAP_TYPE;
                    // map(*) is any map; otherwise the form is map(K, V), and K must be a plain
                    // type.
                    if (!tryStar())
                    {
                        ItemType key = parseItemType();
                        if (!(key is PlainType keyType))
                        {
                            grumble("The key type of a map type must be atomic");
                            return null;
                        }
                        readToken(Token.COMMA);
                        result = new MapType(keyType, parseSequenceType());
                    }
                    break;
                case "array":
                    // array(*) is any array; array(T) has members of sequence type T.
                    result = tryStar() ? ArrayItemType.ANY_ARRAY_TYPE : new ArrayItemType(parseSequenceType());
                    break;
                default:
                    grumble("Unknown item type " + name + "()");
                    return null;
            }
            readToken(Token.RPAREN);
            return result;
        }

        /// <summary>Move past a "*" if it is the current token.</summary>
        private bool tryStar()
        {
            if (t.currentToken == Token.STAR)
            {
                nextToken();
                return true;
            }
            return false;
        }

        /// <summary>The content of element(...) or attribute(...): an optional name or wildcard, then an optional type name ("?" for nillable).</summary>
        private ItemType parseElementOrAttributeTest(int kind)
        {
            if (t.currentToken == Token.RPAREN)
            {
                // element() and attribute() match any node of that kind.
                return NodeKindType.of(kind);
            }
            QNameTest nameTest;
            if (t.currentToken == Token.STAR)
            {
                nextToken();
                nameTest = AnyQNameTest.getInstance();
            }
            else
            {
                NodeTest test = parseNodeTest(kind);
                // The name part is read as a node test for the kind, so an unprefixed element name
                // follows the same namespace rules as a step.
                nameTest = ((NamedXNodeType)test).getQNameTest();
            }
            if (t.currentToken != Token.COMMA)
            {
                // element(*) with no type is the same as element().
                return nameTest is AnyQNameTest ? NodeKindType.of(kind) : new NamedXNodeType(kind, nameTest, env.getConfiguration());
            }
            nextToken();
            string typeName = readNameNoAdvance();
            // Unprefixed type names take the default element namespace.
            StructuredQName qName = makeStructuredQName(typeName, env.getDefaultElementNamespace());
            SchemaType contentType = schemaType(qName);
            if (contentType == null)
            {
                grumble("Unknown type " + typeName, "XPST0008");
            }
            nextToken();
            bool nillable = false;
            // A '?' after the type makes an element test nillable; attribute tests take none.
            if (kind == Type.ELEMENT && t.currentToken == Token.QMARK)
            {
                nillable = true;
                nextToken();
            }
            return new NamedXNodeType(kind, nameTest, contentType, nillable, env.getConfiguration());
        }

        /// <summary>The content of function(...): "*", or argument types followed by ") as" and the result type.</summary>
        private ItemType parseFunctionTest()
        {
            // function(*) matches any function.
            if (tryStar())
            {
                readToken(Token.RPAREN);
                return AnyFunctionType.getInstance();
            }
            List<SequenceType> args = new List<SequenceType>();
            while (t.currentToken != Token.RPAREN)
            {
                args.Add(parseSequenceType());
                if (t.currentToken != Token.RPAREN)
                {
                    readToken(Token.COMMA);
                }
            }
            nextToken();
            SequenceType result = SequenceType.ANY_SEQUENCE;
            // Before XPath 4.0, 'as' and a result type are required. At 4.0 they may be left out,
            // and the result type is then item()*.
            if (!isAllowXPath40Syntax() || isKeyword("as"))
            {
                readKeyword("as");
                result = parseSequenceType();
            }
            return new SpecificFunctionType(args.ToArray(), result);
        }
    }
}
