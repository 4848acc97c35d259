namespace Saxon.Hej.style
{
    using Saxon.Hej.om;

    /// <summary>
    /// xsl:import-schema: imports the schema components of a namespace (from schema-location, or
    /// an inline xs:schema child). Only a schema-aware processor can use it: here the principal
    /// module reports it (XTSE1650) when it imports the schemas of the package.
    /// </summary>
    public class XSLImportSchema : StyleElement
    {
        public override bool isDeclaration() => true;

        /// <summary>The role the schema is imported for (the role attribute), or null for the default role.</summary>
        public string getSchemaRole() => getAttributeValue(NamespaceUri.NULL, "role")?.Trim();

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                if (!(n.hasURI(NamespaceUri.NULL) && (n.getLocalPart() == "namespace" || n.getLocalPart() == "schema-location" || n.getLocalPart() == "role")))
                {
                    checkUnknownAttribute(n);
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
        }
    }
}
