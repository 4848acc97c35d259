namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.linked;
    using Saxon.Hej.value;

    /// <summary>An xsl:param of a template, xsl:iterate, or (handled by XSLFunction) xsl:function.</summary>
    public class XSLLocalParam : XSLGeneralVariable
    {
        private LocalParam compiledParam;

        /// <summary>
        /// tunnel is accepted only when the parent is xsl:template; required is accepted for every
        /// parent.
        /// </summary>
        protected override bool allowsAttribute(string name) =>
            name == "required" || (name == "tunnel" && getParent() is XSLTemplate);

        protected internal override bool isPermittedChild(StyleElement parent) => parent.mayContainParam();

        public bool isRequiredParam() => required;

        public bool isTunnelParam() => tunnel;

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is StyleElement p && p.mayContainParam()))
            {
                compileError("xsl:param is not allowed here", "XTSE0010");
            }
            // Walks back through the earlier siblings. Only xsl:param and xsl:context-item may
            // come before a param. The first other sibling is reported, and the walk stops there.
            for (NodeImpl sib = getPreviousSibling(); sib != null; sib = sib.getPreviousSibling())
            {
                if (!(sib is XSLLocalParam || sib is XSLContextItem))
                {
                    compileError("xsl:param elements must come before any other children", "XTSE0010");
                    break;
                }
                // Each param is compared only with the earlier ones. With three params of the same
                // name, the second and third are each reported.
                if (sib is XSLLocalParam other && other.getVariableQName().Equals(getVariableQName()))
                {
                    compileError("The name of the parameter is not unique", "XTSE0580");
                }
            }
            // A required parameter may have neither a select attribute nor content.
            if (required && (select != null || hasChildNodes()))
            {
                compileError("A required parameter cannot have a default value", "XTSE0010");
            }
            base.validate(decl);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            LocalParam p = getCompiledParam();
            p.setTunnel(tunnel);
            p.setRequiredParam(required);
            p.setRequiredType(getSourceBinding().getDeclaredType());
            bool hasDefault = select != null || hasChildNodes();
            SequenceType declared = getSourceBinding().getDeclaredType();
            // A select expression is compiled when there is a default, or when no type is
            // declared. A param with a declared type and no default gets null, so as="xs:integer"
            // on its own yields no select expression.
            p.setSelectExpression(hasDefault || declared == null ? compileValue(exec, decl, "XTTE0600") : null);
            return p;
        }

        /// <summary>The param instruction, made once, to which references are bound.</summary>
        public LocalParam getCompiledParam()
        {
            // Made once, and its references are fixed up as soon as it is created. Every caller,
            // including compile, therefore shares the same LocalParam.
            if (compiledParam == null)
            {
                compiledParam = new LocalParam();
                compiledParam.setVariableQName(getVariableQName());
                compiledParam.setLocation(allocateLocation());
                getSourceBinding().fixupReferences(compiledParam);
            }
            return compiledParam;
        }
    }
}
