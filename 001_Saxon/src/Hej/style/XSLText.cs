namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:text: a text node with the content of the element (whitespace kept; a text value template if expand-text is on).</summary>
    public class XSLText : StyleElement
    {
        /// <summary>
        /// False unless disable-output-escaping is present and true; it becomes the second argument
        /// of the compiled ValueOf.
        /// </summary>
        private bool disable;

        public override bool isInstruction() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "disable-output-escaping")
                {
                    disable = processBooleanAttribute("disable-output-escaping", att.getValue());
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            foreach (NodeInfo child in children())
            {
                if (child is StyleElement)
                {
                    compileError("xsl:text must not contain child elements", "XTSE0010");
                }
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // Since validate rejects child elements, the string value is the literal text of the
            // element, whitespace included.
            string text = getUnicodeStringValue().ToString();
            // With expand-text on, the text is parsed as a text value template, so braces enclose
            // expressions; otherwise it is a fixed string.
            Expression content = isExpandingText() ? makeTextValueTemplate(text, this) : new StringLiteral(text);
            return new ValueOf(content, disable, true);
        }
    }
}
