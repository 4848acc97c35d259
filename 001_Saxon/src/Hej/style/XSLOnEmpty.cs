namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;

    /// <summary>xsl:on-empty (and, as a subclass, xsl:on-non-empty): content delivered only if the rest of the sequence constructor delivers nothing (or something).</summary>
    public class XSLOnEmpty : XSLSequence
    {
        public override void validate(ComponentDeclaration decl)
        {
            // Only xsl:on-empty itself has to be last; xsl:on-non-empty inherits this class and
            // skips the check.
            if (this is XSLOnEmpty && !(this is XSLOnNonEmpty))
            {
                for (tree.linked.NodeImpl sib = getNextSibling(); sib != null; sib = sib.getNextSibling())
                {
                    // Trailing xsl:fallback siblings are allowed; a single error is reported
                    // however many other siblings follow.
                    if (!(sib is XSLFallback))
                    {
                        compileError("xsl:on-empty must be the last instruction of its sequence constructor", "XTSE0010");
                        break;
                    }
                }
            }
            base.validate(decl);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Expression content = base.compile(exec, decl);
            // The same compiled content is wrapped differently for each of the two elements.
            return this is XSLOnNonEmpty ? new OnNonEmptyExpr(content) : new OnEmptyExpr(content);
        }
    }
}
