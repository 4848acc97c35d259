namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:apply-imports: the context item is processed by a template rule of the modules imported by the current rule's module.</summary>
    public class XSLApplyImports : StyleElement
    {
        public override bool isInstruction() => true;

        public override void validate(ComponentDeclaration decl)
        {
            foreach (NodeInfo child in children())
            {
                // Shared with xsl:next-match, a subclass. Only next-match also accepts
                // xsl:fallback children.
                if (!(child is XSLWithParam) && !(this is XSLNextMatch && child is XSLFallback))
                {
                    compileError("Invalid element " + child.getDisplayName() + " within " + getDisplayName(), "XTSE0010");
                }
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // The instruction kind follows the runtime class of this element.
            ApplyImports inst = this is XSLNextMatch ? new NextMatch() : new ApplyImports();
            // The false call collects ordinary parameters and the true call collects tunnel
            // parameters.
            inst.setActualParams(XSLWithParam.getWithParamInstructions(this, exec, decl, false));
            inst.setTunnelParams(XSLWithParam.getWithParamInstructions(this, exec, decl, true));
            return inst;
        }
    }
}
