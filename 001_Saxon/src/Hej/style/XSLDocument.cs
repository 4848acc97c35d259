namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:document: a new document node with the content given.</summary>
    public class XSLDocument : StyleElement
    {
        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                if (n.hasURI(NamespaceUri.NULL) && n.getLocalPart() == "validation")
                {
                    XSLElement.checkValidation(this, att.getValue());
                }
                else if (n.hasURI(NamespaceUri.NULL) && n.getLocalPart() == "type")
                {
                    compileError("The type attribute requires a schema-aware processor", "XTSE1660");
                }
                else
                {
                    checkUnknownAttribute(n);
                }
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => new DocumentInstr(false, compileSequenceConstructor(exec, decl, false));
    }
}
