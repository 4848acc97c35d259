namespace Saxon.Hej.style
{
    using Saxon.Hej.om;

    /// <summary>xsl:namespace-alias: literal result elements (and attributes) in one namespace are output in another.</summary>
    public class XSLNamespaceAlias : StyleElement
    {
        public override bool isDeclaration() => true;

        private NamespaceUri prefixToUri(string attribute)
        {
            string prefix = getAttributeValue(NamespaceUri.NULL, attribute)?.Trim();
            if (prefix == null)
            {
                reportAbsence(attribute);
                return null;
            }
            // #default means the default namespace, looked up with the empty prefix.
            NamespaceUri uri = getURIForPrefix(prefix == "#default" ? "" : prefix, true);
            // A named prefix bound to an empty URI counts as undeclared; for #default an empty URI
            // is allowed and means no namespace.
            if (uri == null || prefix != "#default" && uri.isEmpty())
            {
                compileError("Namespace prefix " + prefix + " is not declared", "XTSE0812");
            }
            return uri;
        }

        /// <summary>
        /// The alias is registered at indexing time; if either prefix failed, the error is already
        /// reported and nothing is added.
        /// </summary>
        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            NamespaceUri stylesheetUri = prefixToUri("stylesheet-prefix");
            NamespaceUri resultUri = prefixToUri("result-prefix");
            // The result prefix itself is passed on with its URI, #default becoming the empty
            // prefix.
            string resultPrefix = getAttributeValue(NamespaceUri.NULL, "result-prefix")?.Trim();
            if (stylesheetUri != null && resultUri != null)
            {
                top.addNamespaceAlias(decl, stylesheetUri, resultPrefix == "#default" ? "" : resultPrefix, resultUri);
            }
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                if (!(n.hasURI(NamespaceUri.NULL) && (n.getLocalPart() == "stylesheet-prefix" || n.getLocalPart() == "result-prefix")))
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
    }
}
