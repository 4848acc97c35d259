namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>xsl:select (XSLT 4.0): the value of the XPath expression written as the element's text content.</summary>
    public class XSLSelect : StyleElement
    {
        private Expression select;

        public override bool isInstruction() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                // Every attribute goes through checkUnknownAttribute, because this element
                // declares no attributes of its own.
                checkUnknownAttribute(att.getNodeName());
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            requireXslt40Element();
            foreach (NodeInfo child in children())
            {
                if (child is StyleElement)
                {
                    compileError("xsl:select must not contain child elements", "XTSE0010");
                }
            }
            string text = getUnicodeStringValue().ToString();
            // Whitespace-only content counts as no expression.
            if (text.Trim().Length == 0)
            {
                compileError("xsl:select must contain an expression", "XTSE0010");
                // On this error select stays null, and compile then falls back to an empty
                // sequence.
                return;
            }
            select = typeCheck("select", makeExpression(text, null));
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => select ?? Literal.makeEmptySequence();
    }
}
