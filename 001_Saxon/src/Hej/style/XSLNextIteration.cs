namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.linked;

    /// <summary>xsl:next-iteration: sets the parameters of the innermost xsl:iterate for the next item.</summary>
    public class XSLNextIteration : StyleElement
    {
        public override bool isInstruction() => true;

        /// <summary>
        /// Check that the element is in a tail position of an xsl:iterate: nothing but xsl:fallback
        /// follows it, nor any of its ancestors up to the xsl:iterate, and those are only
        /// xsl:if, xsl:choose, xsl:when, xsl:otherwise, xsl:try and xsl:catch (XTSE3120).
        /// </summary>
        public static void checkTailPosition(StyleElement element)
        {
            for (NodeImpl n = element; !(n is XSLIterate); n = (NodeImpl)n.getParent())
            {
                bool ok = n != null && !(n is XSLModuleRoot)
                    && (n == element || n is XSLIf || n is XSLChoose || n is XSLWhen || n is XSLOtherwise || n is XSLTry || n is XSLCatch);
                for (NodeImpl sib = n?.getNextSibling(); ok && sib != null; sib = sib.getNextSibling())
                {
                    ok = sib is XSLFallback || sib is XSLWhen || sib is XSLOtherwise || sib is XSLCatch;
                }
                if (!ok)
                {
                    element.compileError(element.getDisplayName() + " must be in a tail position within xsl:iterate", "XTSE3120");
                    return;
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTailPosition(this);
            checkChildren(child => child is XSLWithParam || child is XSLFallback, "Only xsl:with-param is allowed within xsl:next-iteration");
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            NextIteration next = new NextIteration();
            next.setParameters(XSLWithParam.getWithParamInstructions(this, exec, decl, false));
            return next;
        }
    }
}
