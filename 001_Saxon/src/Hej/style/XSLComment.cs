namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:comment, and the base of xsl:processing-instruction and xsl:namespace: simple content from select or the sequence constructor.</summary>
    public class XSLComment : StyleElement
    {
        protected Expression select;
        protected Expression name;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        /// <summary>
        /// Subclasses return true to accept the name attribute and to require it.
        /// </summary>
        protected virtual bool hasName() => false;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                string f = n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "";
                if (f == "select")
                {
                    select = makeExpression(att.getValue(), att);
                }
                else if (f == "name" && hasName())
                {
                    name = makeAttributeValueTemplate(att.getValue(), att);
                }
                else
                {
                    checkUnknownAttribute(n);
                }
            }
            if (hasName() && name == null)
            {
                reportAbsence("name");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // The error code depends on the element: XTSE0910 for xsl:namespace, XTSE0940 for the
            // others.
            checkNoSelectAndContent(select, this is XSLNamespace ? "XTSE0910" : "XTSE0940");
            select = typeCheck("select", select);
        }

        /// <summary>
        /// select may be null, in which case the content comes from the sequence constructor.
        /// </summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl) => new Comment(makeSimpleContent(select, null, exec, decl));
    }
}
