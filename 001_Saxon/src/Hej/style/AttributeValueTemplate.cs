namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions.registry;
    using Saxon.Hej.trans;

    /// <summary>
    /// Compiles attribute value templates (and text value templates): fixed text with XPath
    /// expressions in curly braces, doubled braces standing for themselves. The value of each
    /// expression is atomized and its items joined with single spaces.
    /// </summary>
    public static class AttributeValueTemplate
    {
        /// <summary>The expression giving the string value of the template.</summary>
        public static Expression make(string avt, StaticContext env)
        {
            List<Expression> parts = new List<Expression>();
            BuiltInFunctionSet fn = env.getConfiguration().getXPathFunctionSet(31);
            StringBuilder text = new StringBuilder();
            int i = 0;
            while (i < avt.Length)
            {
                char c = avt[i];
                // Doubled braces are tested first, so "{{" gives a literal brace and never opens
                // an expression.
                if (c == '{' && i + 1 < avt.Length && avt[i + 1] == '{' || c == '}' && i + 1 < avt.Length && avt[i + 1] == '}')
                {
                    text.Append(c);
                    i += 2;
                }
                else if (c == '}')
                {
                    // A single closing brace outside an expression is a static error.
                    throw new XPathException("Closing curly brace in attribute value template \"" + avt + "\" must be doubled", "XTSE0370");
                }
                else if (c == '{')
                {
                    // Text gathered so far becomes a literal ahead of the expression, keeping
                    // parts in source order.
                    if (text.Length > 0)
                    {
                        parts.Add(new StringLiteral(text.ToString()));
                        text.Clear();
                    }
                    int end = -1;
                    Expression exp = parseEnclosed(avt, i + 1, env, ref end);
                    if (end < 0)
                    {
                        throw new XPathException("Missing closing curly brace in attribute value template \"" + avt + "\"", "XTSE0350");
                    }
                    // "{}", or an expression that simplifies to an empty sequence, adds nothing.
                    // "a{}b" gives concat("a", "b").
                    if (!(exp is Literal lit && lit.getGroundedValue().getLength() == 0) && end > i + 1)
                    {
                        Expression atomized = Atomizer.makeAtomizer(exp, null);
                        // Example: {(1, 2)} gives "1 2"; an empty sequence gives "".
                        parts.Add(call(fn, env, "string-join", atomized, new StringLiteral(" ")));
                    }
                    i = end + 1;
                }
                else
                {
                    text.Append(c);
                    i++;
                }
            }
            // An empty template still yields one part, the literal "".
            if (text.Length > 0 || parts.Count == 0)
            {
                parts.Add(new StringLiteral(text.ToString()));
            }
            // A single part is used directly, with no concat call.
            Expression result = parts.Count == 1 ? parts[0] : call(fn, env, "concat", parts.ToArray());
            ExpressionTool.setDeepRetainedStaticContext(result, env.makeRetainedStaticContext());
            return result;
        }

        private static Expression call(BuiltInFunctionSet set, StaticContext env, string name, params Expression[] args)
        {
            Saxon.Hej.functions.SystemFunction f = set.makeFunction(name, args.Length);
            f.setRetainedStaticContext(env.makeRetainedStaticContext());
            return f.makeFunctionCall(args);
        }

        /// <summary>Parse the expression starting at start and ending at the matching closing brace, whose offset is set in end (-1 if none).</summary>
        private static Expression parseEnclosed(string avt, int start, StaticContext env, ref int end)
        {
            // Results are cached per token offset, so repeated calls for the same token do not
            // count its brace twice.
            Dictionary<int, bool> seen = new Dictionary<int, bool>();
            int depth = 0;
            int close = -1;
            bool finished(Tokenizer t)
            {
                int offset = t.currentTokenStartOffset;
                if (!seen.TryGetValue(offset, out bool done))
                {
                    // Past the end of the string, '\0' matches no brace.
                    char c = offset < avt.Length ? avt[offset] : '\0';
                    // Only a closing brace at depth 0 ends the expression. Braces nested inside
                    // it, as in a map constructor, raise and lower the depth.
                    done = c == '}' && depth == 0;
                    depth += c == '{' ? 1 : c == '}' ? -1 : 0;
                    seen[offset] = done;
                    if (done)
                    {
                        close = offset;
                    }
                }
                return done;
            }
            XPathParser parser = env.getConfiguration().newExpressionParser("XP", false, env);
            // "{}" needs no parse; it is the empty sequence.
            Expression exp = start < avt.Length && avt[start] == '}' ? Literal.makeEmptySequence() : parser.parse(avt, start, finished, env);
            // close stays -1 if no closing brace at depth 0 was reached.
            end = start < avt.Length && avt[start] == '}' ? start : close;
            ExpressionTool.setDeepRetainedStaticContext(exp, env.makeRetainedStaticContext());
            return exp.simplify();
        }
    }
}
