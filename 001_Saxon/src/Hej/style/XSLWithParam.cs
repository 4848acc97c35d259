namespace Saxon.Hej.style
{
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.linked;
    using Saxon.Hej.value;

    /// <summary>An xsl:with-param element of apply-templates, call-template, apply-imports, next-match or next-iteration.</summary>
    public class XSLWithParam : XSLGeneralVariable
    {
        /// <summary>
        /// tunnel is the only attribute allowed here beyond those of every variable-like element.
        /// </summary>
        protected override bool allowsAttribute(string name) => name == "tunnel";

        public override bool isGlobal() => false;

        public bool isTunnelParam() => tunnel;

        protected internal override bool isPermittedChild(StyleElement parent) =>
            parent is XSLApplyTemplates || parent is XSLEvaluate || parent is XSLCallTemplate || parent is XSLApplyImports || parent is XSLNextMatch || parent is XSLNextIteration;

        public override void validate(ComponentDeclaration decl)
        {
            if (!isPermittedChild((StyleElement)getParent()))
            {
                compileError("xsl:with-param is not allowed here", "XTSE0010");
            }
            // Only earlier siblings are compared, so a duplicate pair is reported once, on the
            // later element. The same name used once as a tunnel parameter and once as a normal
            // parameter is allowed.
            for (NodeImpl sib = getPreviousSibling(); sib != null; sib = sib.getPreviousSibling())
            {
                if (sib is XSLWithParam w && w.getVariableQName().Equals(getVariableQName()) && w.tunnel == tunnel)
                {
                    compileError("Duplicate parameter name", "XTSE0670");
                }
            }
            base.validate(decl);
        }

        public WithParam compileWithParam(Compilation exec, ComponentDeclaration decl)
        {
            WithParam w = new WithParam(getVariableQName(), compileValue(exec, decl, "XTTE0590"), tunnel);
            // The required type is set only when an as attribute declared one.
            if (getSourceBinding().getDeclaredType() != null)
            {
                w.setRequiredType(getSourceBinding().getDeclaredType());
            }
            return w;
        }

        /// <summary>The compiled xsl:with-param children of an element, tunnel or not as asked.</summary>
        public static WithParam[] getWithParamInstructions(StyleElement parent, Compilation exec, ComponentDeclaration decl, bool tunnel)
        {
            // Tunnel and non-tunnel parameters are compiled by separate calls, each in document
            // order.
            WithParam[] list = parent.children().OfType<XSLWithParam>().Where(w => w.tunnel == tunnel).Select(w => w.compileWithParam(exec, decl)).ToArray();
            // An empty result is the shared EMPTY_ARRAY rather than a new empty array.
            return list.Length == 0 ? WithParam.EMPTY_ARRAY : list;
        }
    }
}
