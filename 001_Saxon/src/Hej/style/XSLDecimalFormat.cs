namespace Saxon.Hej.style
{
    using Saxon.Hej.om;

    /// <summary>xsl:decimal-format: the symbols format-number uses, for the default format or a named one.</summary>
    public class XSLDecimalFormat : StyleElement
    {
        public override bool isDeclaration() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                string f = n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "";
                if (f == "name")
                {
                    // Parsed here only to report an invalid QName early. compileDeclaration reads
                    // the name again.
                    makeQName(att.getValue(), "XTSE0280", "name");
                }
                else if (System.Array.IndexOf(trans.DecimalSymbols.propertyNames, f) >= 0)
                {
                    if (!trans.DecimalSymbols.isValidSymbol(f, att.getValue()))
                    {
                        // Validity is decided by isValidSymbol. The message names only the
                        // single-character case.
                        invalidAttribute(f, "a single character");
                    }
                }
                else
                {
                    checkUnknownAttribute(n);
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkEmpty();
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            string name = getAttributeValue(NamespaceUri.NULL, "name");
            trans.DecimalFormatManager dfm = getPackageData().getDecimalFormatManager();
            // With no name, the default format is changed. Otherwise the named format is obtained
            // for the QName.
            trans.DecimalSymbols symbols = name == null ? dfm.getDefaultDecimalFormat() : dfm.obtainNamedDecimalFormat(makeQName(name, "XTSE0280", "name"));
            foreach (string f in trans.DecimalSymbols.propertyNames)
            {
                // Absent attributes are skipped, leaving that symbol as it already was.
                if (getAttributeValue(NamespaceUri.NULL, f) is string v)
                {
                    // The declaration's precedence goes with each symbol, so settings for one
                    // format from several declarations can be weighed.
                    symbols.setSymbol(f, v, decl.getPrecedence());
                }
            }
        }
    }
}
