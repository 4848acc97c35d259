namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>xsl:copy-of: deep copies of the nodes selected (other items as they are).</summary>
    public class XSLCopyOf : StyleElement
    {
        private Expression select;
        private bool copyNamespaces = true;
        /// <summary>
        /// Defaults to false when copy-accumulators is absent.
        /// </summary>
        private bool copyAccumulators;
        private string validationAtt, typeAtt;
        private int validation;
        private SchemaType schemaType;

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
                    case "validation": validationAtt = att.getValue(); break;
                    case "type": typeAtt = att.getValue(); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            // Computed before the select check, so both a validation error and a missing select
            // can be reported.
            validation = XSLElement.validationAction(this, validationAtt, typeAtt, out schemaType);
            if (select == null)
            {
                reportAbsence("select");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // xsl:copy-of must have no content.
            checkEmpty();
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            CopyOf c = new CopyOf(select, copyNamespaces, validation, schemaType, false);
            // Accumulator copying is set after construction, not passed to the constructor.
            c.setCopyAccumulators(copyAccumulators);
            return c;
        }
    }
}
