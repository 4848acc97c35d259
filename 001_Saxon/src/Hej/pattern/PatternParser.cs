namespace Saxon.Hej.pattern
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// Parses XSLT 3.0 match patterns into Pattern objects: unions, intersections and differences of path
    /// patterns; paths of steps on the child, attribute, self, descendant(-or-self) and namespace axes,
    /// rooted at "/", "//", a variable reference or a call on doc, id, element-with-id, key or root; "."
    /// with predicates; and parenthesized patterns. Predicates are ordinary XPath expressions.
    /// </summary>
    public class PatternParser : XPathParser
    {
        public PatternParser(StaticContext env) : base(env)
        {
        }

        /// <summary>Parse a pattern; the result is a Pattern.</summary>
        public override Expression parse(string pattern, int start, System.Predicate<Tokenizer> finished, StaticContext env)
        {
            prepare(env);
            startTokenizer(pattern, start, finished);
            Pattern p = parseUnionPattern();
            // Anything left after the union pattern, other than end of input, is an error.
            if (t.currentToken != Token.EOF)
            {
                grumble("Unexpected token " + currentTokenDisplay() + " in pattern");
            }
            // The original text runs from start up to the beginning of the current token, so any
            // terminating token is excluded. It is trimmed.
            p.setOriginalText(pattern.Substring(start, t.currentTokenStartOffset - start).Trim());
            setLocation(p, start);
            return p;
        }

        private Pattern parseUnionPattern()
        {
            Pattern p = parseIntersectPattern();
            // Both the keyword "union" and "|" are accepted.
            while (t.currentToken == Token.UNION || t.currentToken == Token.VBAR)
            {
                nextToken();
                // Unions group left to right: a|b|c becomes Union(Union(a, b), c).
                p = new UnionPattern(p, parseIntersectPattern());
            }
            return p;
        }

        /// <summary>
        /// Intersect and except bind tighter than union and share one level, grouping left to
        /// right. For example, a except b intersect c becomes Intersect(Except(a, b), c).
        /// </summary>
        private Pattern parseIntersectPattern()
        {
            Pattern p = parsePathPattern();
            while (t.currentToken == Token.INTERSECT || t.currentToken == Token.EXCEPT)
            {
                bool intersect = t.currentToken == Token.INTERSECT;
                nextToken();
                Pattern q = parsePathPattern();
                p = intersect ? new IntersectPattern(p, q) : (Pattern)new ExceptPattern(p, q);
            }
            return p;
        }

        private Pattern parsePathPattern()
        {
            int offset = t.currentTokenStartOffset;
            if (t.currentToken == Token.DOT)
            {
                nextToken();
                // "." on its own matches any item. Its predicates are tested with that item as the
                // focus.
                return withPredicates(new ItemTypePattern(AnyItemType.INSTANCE), parsePredicates());
            }
            if (t.currentToken == Token.SLASH || t.currentToken == Token.SLASH_SLASH)
            {
                // After "/" the upper pattern must be the parent document node. After "//" it may
                // be any ancestor document node.
                int axis = t.currentToken == Token.SLASH ? AxisInfo.PARENT : AxisInfo.ANCESTOR;
                nextToken();
                Pattern root = new NodeTestPattern(NodeKindType.DOCUMENT);
                // A lone "/" matches only a document node. "//" always requires a following step.
                return axis == AxisInfo.PARENT && !startsStep() ? root : parseRelativePattern(root, axis);
            }
            Expression rooted = null;
            if (t.currentToken == Token.DOLLAR)
            {
                rooted = parseVariableReference();
            }
            else if (t.currentToken is Token.NameToken n && t.peekAhead() == Token.LPAREN && isRootFunction(n.getValue()))
            {
                // The name token is consumed here and passed to parseFunctionCall separately.
                nextToken();
                rooted = parseFunctionCall(n.getValue(), null, offset);
            }
            if (rooted == null)
            {
                // With no variable or listed function call at the start, the whole pattern is
                // relative.
                return parseRelativePattern(null, 0);
            }
            // Predicates after the rooted expression filter that expression itself, before it is
            // wrapped as a NodeSetPattern.
            foreach (Expression predicate in parsePredicates())
            {
                rooted = new FilterExpression(rooted, predicate);
            }
            Pattern start = new NodeSetPattern(rooted);
            if (t.currentToken == Token.SLASH || t.currentToken == Token.SLASH_SLASH)
            {
                int axis = t.currentToken == Token.SLASH ? AxisInfo.PARENT : AxisInfo.ANCESTOR;
                nextToken();
                return parseRelativePattern(start, axis);
            }
            return start;
        }

        private static bool isRootFunction(string name)
        {
            // Only the "fn:" prefix is removed, so a name with any other prefix is not treated as
            // a root function.
            string local = name.StartsWith("fn:") ? name.Substring(3) : name;
            return local == "doc" || local == "id" || local == "element-with-id" || local == "key" || local == "root";
        }

        private bool startsStep()
        {
            Token tok = t.currentToken;
            // These are the tokens that can begin a step. They decide whether a "/" stands alone.
            return tok is Token.NameToken || tok is Token.Wildcard || tok == Token.STAR || tok == Token.AT || tok == Token.LPAREN;
        }

        /// <summary>Steps separated by "/" or "//", the first of them qualified by the upper pattern if there is one.</summary>
        private Pattern parseRelativePattern(Pattern upper, int upwardsAxis)
        {
            Pattern p = parseStepPattern(out int stepAxis);
            if (upper != null)
            {
                // A first step on a descendant axis lets the upper pattern match any ancestor,
                // overriding the separator. For example, /descendant::x uses ANCESTOR.
                p = new AncestorQualifiedPattern(p, upper, isDescendantAxis(stepAxis) ? AxisInfo.ANCESTOR : upwardsAxis);
            }
            while (t.currentToken == Token.SLASH || t.currentToken == Token.SLASH_SLASH)
            {
                int axis = t.currentToken == Token.SLASH ? AxisInfo.PARENT : AxisInfo.ANCESTOR;
                nextToken();
                Pattern step = parseStepPattern(out stepAxis);
                // Each new step becomes the base, and the path so far becomes the upper pattern.
                // For example, a/b/c becomes AQP(c, AQP(b, a, PARENT), PARENT).
                p = new AncestorQualifiedPattern(step, p, isDescendantAxis(stepAxis) ? AxisInfo.ANCESTOR : axis);
            }
            return p;
        }

        private static bool isDescendantAxis(int axis) => axis == AxisInfo.DESCENDANT || axis == AxisInfo.DESCENDANT_OR_SELF;

        /// <summary>A step: an optional axis, a node test and predicates; or a parenthesized pattern with predicates.</summary>
        private Pattern parseStepPattern(out int axis)
        {
            // A parenthesized pattern or a type pattern reports CHILD as its axis.
            axis = AxisInfo.CHILD;
            if (t.currentToken == Token.LPAREN)
            {
                nextToken();
                Pattern inner = parseUnionPattern();
                readToken(Token.RPAREN);
                return withPredicates(inner, parsePredicates());
            }
            // The two nextToken calls skip "type" and "(".
            if (isAllowXPath40Syntax() && isKeywordPair("type", "("))
            {
                nextToken();
                nextToken();
                Pattern typePattern = (Pattern)parserExtension.parseTypePattern(this);
                readToken(Token.RPAREN);
                return withPredicates(typePattern, parsePredicates());
            }
            if (t.currentToken == Token.AT)
            {
                nextToken();
                axis = AxisInfo.ATTRIBUTE;
            }
            else if (t.currentToken is Token.NameToken n && t.peekAhead() == Token.COLON_COLON)
            {
                // The position in axisName is the axis code. An unknown name gives -1, which fails
                // the check below.
                axis = System.Array.IndexOf(AxisInfo.axisName, n.getValue());
                if (axis != AxisInfo.CHILD && axis != AxisInfo.ATTRIBUTE && axis != AxisInfo.SELF && axis != AxisInfo.NAMESPACE && !isDescendantAxis(axis))
                {
                    grumble("The axis " + n.getValue() + " is not allowed in a pattern");
                }
                // These two calls skip the axis name and "::".
                nextToken();
                nextToken();
            }
            NodeTest test = parseNodeTest(AxisInfo.principalNodeType[axis]);
            // A child step whose node test selects attributes is treated as an attribute-axis
            // step.
            if (axis == AxisInfo.CHILD && test != null && test.getItemType().getPrimitiveType() == Type.ATTRIBUTE)
            {
                axis = AxisInfo.ATTRIBUTE;
            }
            // A null test is replaced by the widest node test for the axis.
            test ??= axis == AxisInfo.ATTRIBUTE ? NodeKindType.ATTRIBUTE : axis == AxisInfo.NAMESPACE ? NodeKindType.NAMESPACE
                : axis == AxisInfo.SELF ? AnyXNodeType.getInstance() : MultipleNodeKindTest.CHILD_NODE;
            return makeStepPattern(axis, test, parsePredicates());
        }

        private List<Expression> parsePredicates()
        {
            List<Expression> predicates = new List<Expression>();
            while (t.currentToken == Token.LSQB)
            {
                nextToken();
                predicates.Add(parseExpression());
                readToken(Token.RSQB);
            }
            return predicates;
        }

        /// <summary>
        /// The pattern for a step with its predicates. Predicates that may depend on the node's position among
        /// its siblings are evaluated by selecting the step again from the node's parent (the node must be among them).
        /// </summary>
        private Pattern makeStepPattern(int axis, NodeTest test, List<Expression> predicates)
        {
            Pattern p = new NodeTestPattern(test);
            if (predicates.Count == 0)
            {
                return p;
            }
            bool siblingAxis = axis == AxisInfo.CHILD || axis == AxisInfo.ATTRIBUTE || axis == AxisInfo.NAMESPACE;
            // Only a single integer literal on the child axis takes this form. The range
            // 1..int.MaxValue keeps the cast lossless, while 0, negative or larger values take the
            // general route.
            if (predicates.Count == 1 && axis == AxisInfo.CHILD && predicates[0] is Literal lit
                && lit.getGroundedValue() is IntegerValue n && n.longValue() >= 1 && n.longValue() <= int.MaxValue)
            {
                return new SimplePositionalPattern(test, (int)n.longValue());
            }
            // Off the sibling axes, or when no predicate can be positional, predicates are tested
            // directly with a singleton focus.
            if (!siblingAxis || predicates.TrueForAll(isNonPositional))
            {
                return withPredicates(p, predicates);
            }
            // The node matches if it is among parent/axis::test[predicates]. For example,
            // para[last()] matches a node that is in ../child::para[last()].
            Expression selection = new AxisExpression(axis, test);
            foreach (Expression predicate in predicates)
            {
                selection = new FilterExpression(selection, predicate);
            }
            return new BasePatternWithPredicate(p, new VennExpression(new ContextItemExpression(), OperatorSymbol.INTERSECT,
                new SlashExpression(new AxisExpression(AxisInfo.PARENT, null), selection)));
        }

        /// <summary>True if the predicate's value is known to be a boolean or nodes, and it does not use position() or last().</summary>
        private static bool isNonPositional(Expression predicate)
        {
            ItemType type = predicate.getItemType();
            // Only an exact BOOLEAN or a node type counts as non-positional. Numeric or unknown
            // types are treated as possibly positional.
            return (type == BuiltInAtomicType.BOOLEAN || type is GNodeType)
                && (predicate.getDependencies() & (StaticProperty.DEPENDS_ON_POSITION | StaticProperty.DEPENDS_ON_LAST)) == 0;
        }

        private static Pattern withPredicates(Pattern p, List<Expression> predicates)
        {
            // Each predicate wraps the pattern so far, so p[a][b] tests a before b.
            foreach (Expression predicate in predicates)
            {
                p = new BasePatternWithPredicate(p, predicate);
            }
            return p;
        }
    }
}
