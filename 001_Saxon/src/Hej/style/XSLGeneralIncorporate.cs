namespace Saxon.Hej.style
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>The base of xsl:include and xsl:import: reads the module named by the href attribute.</summary>
    public abstract class XSLGeneralIncorporate : StyleElement
    {
        private XSLModuleRoot includedStylesheet;

        public override bool isDeclaration() => true;

        /// <summary>The root of the module read, or null if it could not be read.</summary>
        public XSLModuleRoot getIncludedStylesheet() => includedStylesheet;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (!att.getNodeName().hasURI(NamespaceUri.NULL) || att.getNodeName().getLocalPart() != "href")
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
        }

        /// <summary>Read and preprocess the module named by href (as the stylesheet is first read, in document order).</summary>
        public void loadIncludedStylesheet(Compilation compilation)
        {
            string href = getAttributeValue(NamespaceUri.NULL, "href");
            if (href == null)
            {
                reportAbsence("href");
                return;
            }
            includedStylesheet = compilation.loadStylesheetModule(compilation.resolveModule(Whitespace.trim(href), getBaseURI()), this);
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkEmpty();
            checkTopLevel(this is XSLInclude ? "XTSE0170" : "XTSE0190", false);
        }
    }
}
