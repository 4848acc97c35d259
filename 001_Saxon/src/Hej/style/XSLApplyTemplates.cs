namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;

    /// <summary>xsl:apply-templates: the selected items (by default the children), sorted if there are xsl:sort children, are processed by the rules of a mode.</summary>
    public class XSLApplyTemplates : StyleElement
    {
        private Expression select;
        private StructuredQName modeName;
        private bool useCurrentMode;

        public override bool isInstruction() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                string f = name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "";
                if (f == "select")
                {
                    select = makeExpression(att.getValue(), att);
                }
                else if (f == "mode")
                {
                    string m = Whitespace.trim(att.getValue());
                    useCurrentMode = m == "#current";
                    // "#current" leaves the name null and sets useCurrentMode. "#default" gives
                    // the default mode, and "#unnamed" gives the unnamed mode. Any other value
                    // must be a QName (XTSE0020).
                    modeName = m == "#current" ? null : m == "#default" ? getDefaultMode() : m == "#unnamed" ? Mode.UNNAMED_MODE_NAME : makeQName(m, "XTSE0020", "mode");
                }
                else
                {
                    checkUnknownAttribute(name);
                }
            }
            // With no mode attribute, the default mode applies. With "#current", the name stays
            // null.
            modeName ??= useCurrentMode ? null : getDefaultMode();
            // With no select, all child nodes are processed.
            select ??= new AxisExpression(AxisInfo.CHILD, AnyXNodeType.getInstance());
        }

        protected internal override bool isPermittedChild(StyleElement parent) => false;

        public override void validate(ComponentDeclaration decl)
        {
            foreach (NodeInfo child in children())
            {
                if (!(child is XSLSort || child is XSLWithParam))
                {
                    compileError("Invalid element " + child.getDisplayName() + " within xsl:apply-templates", "XTSE0010");
                }
            }
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // With "#current", no mode is looked up here. The flag passed to ApplyTemplates stands
            // in for it.
            Component.M mode = useCurrentMode ? null : getPrincipalStylesheetModule().getRuleManager().obtainMode(modeName, true);
            // Any xsl:sort children are applied to the selected sequence before templates are
            // applied.
            ApplyTemplates app = new ApplyTemplates(XSLSort.makeSortedSequence(this, select, exec, decl), useCurrentMode, false, mode);
            app.setActualParams(XSLWithParam.getWithParamInstructions(this, exec, decl, false));
            app.setTunnelParams(XSLWithParam.getWithParamInstructions(this, exec, decl, true));
            return app;
        }
    }
}
