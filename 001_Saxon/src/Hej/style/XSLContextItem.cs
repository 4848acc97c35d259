namespace Saxon.Hej.style
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>xsl:context-item in a named template: the type the context item must have, and whether it is required, optional or absent.</summary>
    public class XSLContextItem : StyleElement
    {
        /// <summary>
        /// These are the defaults when the attributes are absent: any item, optional.
        /// </summary>
        private ItemType requiredType = AnyItemType.getInstance();
        private Optionality optionality = Optionality.OPTIONAL;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLTemplate;

        public ItemType getRequiredItemType() => requiredType;

        public Optionality getOptionality() => optionality;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                string f = name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "";
                if (f == "as")
                {
                    try
                    {
                        SequenceType st = makeSequenceType(att.getValue());
                        // Only a single item type is allowed. For example "node()?" or "item()*"
                        // is rejected here.
                        if (st.getCardinality() != expr.StaticProperty.EXACTLY_ONE)
                        {
                            compileError("The as attribute of xsl:context-item must be an item type, with no occurrence indicator", "XTSE0020");
                        }
                        // Still assigned after the error, so checking goes on with the primary
                        // type.
                        requiredType = st.getPrimaryType();
                    }
                    catch (XPathException e)
                    {
                        compileErrorInAttribute(e, "as");
                    }
                }
                else if (f == "use")
                {
                    // The value is trimmed, so surrounding whitespace is allowed. Matching is
                    // case-sensitive.
                    switch (Whitespace.trim(att.getValue()))
                    {
                        case "required": optionality = Optionality.REQUIRED; break;
                        case "optional": optionality = Optionality.OPTIONAL; break;
                        // "absent" maps to PROHIBITED.
                        case "absent": optionality = Optionality.PROHIBITED; break;
                        default: invalidAttribute("use", "required, optional or absent"); break;
                    }
                }
                else
                {
                    checkUnknownAttribute(name);
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // t is assigned only when the parent is XSLTemplate, which the else branch relies on.
            // The element must also have no preceding sibling.
            if (!(getParent() is XSLTemplate t) || getPreviousSibling() != null)
            {
                compileError("xsl:context-item must be the first child of xsl:template", "XTSE0010");
            }
            else if (t.getAttributeValue(NamespaceUri.NULL, "name") == null)
            {
                compileError("xsl:context-item is allowed only in a named template", "XTSE0010");
            }
            // xsl:context-item itself must have no content.
            checkEmpty();
        }
    }
}
