namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:choose: the content of the first xsl:when whose test is true, or else of xsl:otherwise.</summary>
    public class XSLChoose : StyleElement
    {
        public override bool isInstruction() => true;

        public override void validate(ComponentDeclaration decl)
        {
            bool hasWhen = false;
            foreach (NodeInfo child in children())
            {
                // xsl:fallback is accepted here without error, but it does not count as a when,
                // and compile ignores it.
                hasWhen |= child is XSLWhen;
                if (!(child is XSLWhen || child is XSLOtherwise || child is XSLFallback))
                {
                    compileError("Only xsl:when and xsl:otherwise are allowed within xsl:choose", "XTSE0010");
                }
            }
            if (!hasWhen)
            {
                compileError("xsl:choose must contain at least one xsl:when", "XTSE0010");
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            List<Expression> conditions = new List<Expression>();
            List<Expression> actions = new List<Expression>();
            foreach (NodeInfo child in children())
            {
                if (child is XSLWhen w)
                {
                    conditions.Add(w.getCondition());
                    actions.Add(w.compileSequenceConstructor(exec, decl, false));
                }
                else if (child is XSLOtherwise o)
                {
                    // xsl:otherwise becomes a condition that is always true. Conditions are tried
                    // in document order, so it acts as the default.
                    conditions.Add(Literal.makeLiteral(value.BooleanValue.TRUE));
                    actions.Add(o.compileSequenceConstructor(exec, decl, false));
                }
            }
            // The two arrays are parallel: conditions[i] guards actions[i].
            return new Choose(conditions.ToArray(), actions.ToArray());
        }
    }
}
