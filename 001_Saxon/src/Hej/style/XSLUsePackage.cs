namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans.packages;

    /// <summary>
    /// xsl:use-package: the public components of a library package (from the compiler's package
    /// library) become available to this package, less those its xsl:accept children hide; its
    /// xsl:override children declare components that take the place of the used ones here.
    /// </summary>
    public class XSLUsePackage : StyleElement
    {
        public override bool isDeclaration() => true;

        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            string name = getAttributeValue(NamespaceUri.NULL, "name")?.Trim();
            if (name == null)
            {
                reportAbsence("name");
                return;
            }
            string version = getAttributeValue(NamespaceUri.NULL, "package-version")?.Trim() ?? "*";
            StylesheetPackage found = null;
            foreach (PackageDetails d in getCompilation().getCompilerInfo().getPackageLibrary().findPackages(name))
            {
                if (version == "*" || d.nameAndVersion.packageVersion.Equals(new PackageVersion(version)))
                {
                    found = d.loadedPackage;
                }
            }
            if (found == null)
            {
                compileError("Cannot find package " + name + " (version " + version + ")", "XTSE3000");
                return;
            }
            List<XSLAccept> accepts = new List<XSLAccept>();
            foreach (NodeInfo child in children())
            {
                if (child is XSLAccept a)
                {
                    a.processAttributes();
                    accepts.Add(a);
                }
            }
            top.addUsedPackage(found, accepts);
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                if (!(n.hasURI(NamespaceUri.NULL) && (n.getLocalPart() == "name" || n.getLocalPart() == "package-version")))
                {
                    checkUnknownAttribute(n);
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            foreach (NodeInfo child in children())
            {
                if (!(child is XSLAccept || child is XSLOverride))
                {
                    compileError("Only xsl:accept and xsl:override are allowed within xsl:use-package", "XTSE0010");
                }
            }
        }

        /// <summary>Exclude the children from validation as part of this element: the declarations within xsl:override are validated as declarations of their own.</summary>
        public override void validateSubtree(ComponentDeclaration decl, bool excludeStylesheet)
        {
            processAttributes();
            try
            {
                validate(decl);
            }
            catch (trans.XPathException e)
            {
                compileError(e);
            }
        }
    }
}
