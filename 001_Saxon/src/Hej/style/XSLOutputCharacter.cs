namespace Saxon.Hej.style
{
    using Saxon.Hej.om;

    /// <summary>xsl:output-character: one entry of a character map, a character and the string replacing it.</summary>
    public class XSLOutputCharacter : StyleElement
    {
        /// <summary>
        /// -1 until a valid character value is read.
        /// </summary>
        private int codepoint = -1;
        private string replacement;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLCharacterMap;

        public int getCodepoint() => codepoint;

        public string getReplacement() => replacement;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "character":
                        string c = att.getValue();
                        // One UTF-16 unit, or a surrogate pair for a character above U+FFFF:
                        // U+1F600 is two units and gives codepoint 128512.
                        if (c.Length == 1 || c.Length == 2 && char.IsSurrogatePair(c, 0))
                        {
                            codepoint = char.ConvertToUtf32(c, 0);
                        }
                        else
                        {
                            invalidAttribute("character", "a single character");
                        }
                        break;
                    case "string": replacement = att.getValue(); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            // Absence is reported only when the attribute is missing; an invalid value has already
            // been reported above.
            if (codepoint < 0 && getAttributeValue(NamespaceUri.NULL, "character") == null)
            {
                reportAbsence("character");
            }
            // The replacement may be empty, but the attribute must be present.
            if (replacement == null)
            {
                reportAbsence("string");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is XSLCharacterMap))
            {
                compileError("xsl:output-character must be a child of xsl:character-map", "XTSE0010");
            }
            checkEmpty();
        }
    }
}
