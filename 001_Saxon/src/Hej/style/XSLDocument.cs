namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>xsl:document: a new document node with the content given.</summary>
    public class XSLDocument : StyleElement
    {
        private string validationAtt, typeAtt;
        private int validation;
        private SchemaType schemaType;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                // Only validation and type are allowed here. There is no select, so the content
                // always comes from the sequence constructor.
                if (n.hasURI(NamespaceUri.NULL) && n.getLocalPart() == "validation")
                {
                    validationAtt = att.getValue();
                }
                else if (n.hasURI(NamespaceUri.NULL) && n.getLocalPart() == "type")
                {
                    typeAtt = att.getValue();
                }
                else
                {
                    checkUnknownAttribute(n);
                }
            }
            // Computed after both attributes are read, because the validation action depends on
            // the two together.
            validation = XSLElement.validationAction(this, validationAtt, typeAtt, out schemaType);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            DocumentInstr d = new DocumentInstr(false, compileSequenceConstructor(exec, decl, false));
            d.setValidationAction(validation, schemaType);
            return d;
        }
    }
}
