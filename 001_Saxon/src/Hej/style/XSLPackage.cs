namespace Saxon.Hej.style
{
    using Saxon.Hej.om;

    /// <summary>An xsl:stylesheet, xsl:transform or xsl:package element: the root of a stylesheet module.</summary>
    public class XSLPackage : XSLModuleRoot
    {
        private bool isPackage() => getLocalPart() == "package";

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                string local = name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "";
                // input-type-annotations is accepted only as strip, preserve or unspecified; other
                // values go to checkUnknownAttribute. name, package-version and declared-modes are
                // accepted only on xsl:package.
                if (local == "id" || local == "input-type-annotations" && att.getValue().Trim() is "strip" or "preserve" or "unspecified"
                    || isPackage() && (local == "name" || local == "package-version" || local == "declared-modes"))
                {
                    continue;
                }
                checkUnknownAttribute(name);
            }
        }
    }
}
