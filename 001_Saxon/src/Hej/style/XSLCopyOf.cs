namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;

    /// <summary>xsl:copy-of: deep copies of the nodes selected (other items as they are).</summary>
    public class XSLCopyOf : StyleElement
    {
        private Expression select;
        private bool copyNamespaces = true;
        private bool copyAccumulators;

        public override bool isInstruction() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "copy-namespaces": copyNamespaces = processBooleanAttribute("copy-namespaces", att.getValue()); break;
                    case "copy-accumulators": copyAccumulators = processBooleanAttribute("copy-accumulators", att.getValue()); break;
                    case "validation": XSLElement.checkValidation(this, att.getValue()); break;
                    case "type": compileError("The type attribute requires a schema-aware processor", "XTSE1660"); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (select == null)
            {
                reportAbsence("select");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkEmpty();
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            CopyOf c = new CopyOf(select, copyNamespaces, Validation.STRIP, null, false);
            c.setCopyAccumulators(copyAccumulators);
            return c;
        }
    }
}
