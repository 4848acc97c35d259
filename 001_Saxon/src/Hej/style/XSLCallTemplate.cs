namespace Saxon.Hej.style
{
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:call-template: invokes a named template, checking statically that the parameters match its xsl:param declarations.</summary>
    public class XSLCallTemplate : StyleElement
    {
        private StructuredQName calledTemplateName;
        private XSLTemplate template;
        private NamedTemplate usedTemplate;

        public override bool isInstruction() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "name")
                {
                    calledTemplateName = makeQName(att.getValue(), "XTSE0280", "name");
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
            if (calledTemplateName == null)
            {
                reportAbsence("name");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            foreach (NodeInfo child in children())
            {
                (child as StyleElement)?.processAttributes();
                if (!(child is XSLWithParam))
                {
                    compileError("Only xsl:with-param is allowed within xsl:call-template", "XTSE0010");
                }
            }
            if (calledTemplateName == null)
            {
                return;
            }
            // The template is looked for in this stylesheet first, then among components used from
            // other packages. At most one of the two fields is set.
            template = getPrincipalStylesheetModule().getNamedTemplate(calledTemplateName)?.getSourceElement() as XSLTemplate;
            usedTemplate = template == null ? getPrincipalStylesheetModule().getUsedComponent(new trans.SymbolicName(StandardNames.XSL_TEMPLATE, calledTemplateName))?.getActor() as NamedTemplate : null;
            // For a template from a used package, the parameter checks below are not made.
            if (usedTemplate != null)
            {
                return;
            }
            if (template == null)
            {
                compileError("Cannot find a template named " + calledTemplateName.getDisplayName(), "XTSE0650");
                return;
            }
            // The called template may come later in the document, so its xsl:param attributes may
            // not have been processed yet.
            foreach (NodeInfo p in template.children())
            {
                (p as XSLLocalParam)?.processAttributes();
            }
            foreach (NodeInfo p in template.children())
            {
                // A required non-tunnel parameter with no matching non-tunnel with-param is
                // XTSE0690. Tunnel parameters are exempt.
                if (p is XSLLocalParam lp && lp.isRequiredParam() && !lp.isTunnelParam() && !passes(lp.getVariableQName()))
                {
                    compileError("No value supplied for required parameter " + lp.getVariableQName().getDisplayName(), "XTSE0690");
                }
            }
            foreach (NodeInfo w in children())
            {
                // A non-tunnel with-param that the template does not declare is XTSE0680, reported
                // on the with-param itself.
                if (w is XSLWithParam wp && !wp.isTunnelParam() && !declares(wp.getVariableQName()))
                {
                    wp.compileError("Parameter " + wp.getVariableQName().getDisplayName() + " is not declared in the called template", "XTSE0680");
                }
            }
        }

        private bool passes(StructuredQName name) =>
            children().OfType<XSLWithParam>().Any(wp => !wp.isTunnelParam() && wp.getVariableQName().Equals(name));

        private bool declares(StructuredQName name) =>
            template.children().OfType<XSLLocalParam>().Any(lp => !lp.isTunnelParam() && lp.getVariableQName().Equals(name));

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            CallTemplate call = new CallTemplate(usedTemplate ?? template.getCompiledNamedTemplate(), false);
            // Non-tunnel parameters come first, tunnel parameters second.
            call.setActualParameters(XSLWithParam.getWithParamInstructions(this, exec, decl, false),
                XSLWithParam.getWithParamInstructions(this, exec, decl, true));
            return call;
        }
    }
}
