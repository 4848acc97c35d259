namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>xsl:sequence: the value of the select expression (or of the content).</summary>
    public class XSLSequence : StyleElement
    {
        private Expression select;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        public Expression getSelectExpression() => select;

        public void setSelectExpression(Expression select)
        {
            this.select = select;
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "select")
                {
                    select = makeExpression(att.getValue(), att);
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // A select attribute and content together are an error, so at most one source of the
            // value remains.
            checkNoSelectAndContent(select, "XTSE3185");
            select = typeCheck("select", select);
        }

        /// <summary>
        /// Without select, the content is the value. After the check in validate, a non-null select
        /// means there is no content to compile.
        /// </summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl) => select ?? compileSequenceConstructor(exec, decl, false);
    }
}
