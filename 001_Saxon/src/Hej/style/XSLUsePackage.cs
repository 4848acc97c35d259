namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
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
            // Without a name no package can be looked up, so nothing is registered for this
            // element.
            if (name == null)
            {
                reportAbsence("name");
                return;
            }
            // An absent package-version allows any version.
            string version = getAttributeValue(NamespaceUri.NULL, "package-version")?.Trim() ?? "*";
            PackageVersionRanges ranges = new PackageVersionRanges(version);
            StylesheetPackage found = null;
            PackageVersion foundVersion = null;
            foreach (PackageDetails d in getCompilation().getCompilerInfo().getPackageLibrary().findPackages(name))
            {
                // Keeps the highest version within the ranges. Because the comparison is strict,
                // the first package found wins among equal versions.
                if (ranges.contains(d.nameAndVersion.packageVersion) && (foundVersion == null || d.nameAndVersion.packageVersion.CompareTo(foundVersion) > 0))
                {
                    found = d.loadedPackage;
                    foundVersion = d.nameAndVersion.packageVersion;
                }
            }
            // Also reached when the library holds the name but has no version within the ranges.
            if (found == null)
            {
                compileError("Cannot find package " + name + " (version " + version + ")", "XTSE3000");
                return;
            }
            List<(SymbolicName name, Visibility visibility)> components = PrincipalStylesheetModule.getComponents(found);
            List<XSLAccept> accepts = new List<XSLAccept>();
            foreach (NodeInfo child in children())
            {
                if (child is XSLAccept a)
                {
                    // The children are not validated along with this element (see
                    // validateSubtree). So an xsl:accept has its attributes processed here, before
                    // it is checked against the used package's components.
                    a.processAttributes();
                    a.checkAgainst(components);
                    accepts.Add(a);
                }
                else if (child is XSLOverride)
                {
                    foreach (NodeInfo d in child.children())
                    {
                        // Recorded only when checkOverride finds a target and the used package
                        // holds a component for it. A match whose visibility raised XTSE3060 is
                        // recorded too.
                        if (checkOverride(d as StyleElement, components) is SymbolicName overridden && found.getComponent(overridden) is Saxon.Hej.expr.Component c)
                        {
                            getPackageData().addOverriddenComponent(c);
                        }
                    }
                }
            }
            top.addUsedPackage(found, accepts);
        }

        /// <summary>An overriding named component must override a component of the used package (XTSE3058) that is public or abstract (XTSE3060).</summary>
        private static SymbolicName checkOverride(StyleElement d, List<(SymbolicName name, Visibility visibility)> components)
        {
            // A child that is not a style element arrives as null and yields no name, so it is
            // passed over.
            string name = d?.getAttributeValue(NamespaceUri.NULL, "name");
            // Declarations of any other kind get -1 and are not checked here.
            int kind = d is XSLFunction ? StandardNames.XSL_FUNCTION : d is XSLTemplate ? StandardNames.XSL_TEMPLATE : d is XSLGeneralVariable ? StandardNames.XSL_VARIABLE
                : d is XSLAttributeSet ? StandardNames.XSL_ATTRIBUTE_SET : -1;
            if (name == null || kind < 0)
            {
                return null;
            }
            StructuredQName qName = d.makeQName(name, "XTSE0280", "name");
            int arity = 0;
            // Counts the xsl:param children. The count only matters for functions, since only
            // function names carry an arity: a function with two parameters can override f#2 but
            // not f#1.
            foreach (NodeInfo p in d.children())
            {
                arity += p is XSLLocalParam ? 1 : 0;
            }
            (SymbolicName name, Visibility visibility) target = components.Find(c => c.name.getComponentKind() == kind && c.name.getComponentName().Equals(qName)
                && (!(c.name is SymbolicName.F f) || f.getArity() == arity));
            // Find returns the default tuple, with a null name, when nothing matches.
            if (target.name == null)
            {
                d.compileError("There is no component " + qName.getDisplayName() + " in the used package for xsl:override to override", "XTSE3058");
            }
            else if (target.visibility != Visibility.PUBLIC && target.visibility != Visibility.ABSTRACT)
            {
                d.compileError("The component " + qName.getDisplayName() + " of the used package is " + target.visibility.ToString().ToLowerInvariant() + " and cannot be overridden", "XTSE3060");
            }
            // The target is returned even after an XTSE3060 error.
            return target.name;
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                // name and package-version are read in index, not here.
                if (!(n.hasURI(NamespaceUri.NULL) && (n.getLocalPart() == "name" || n.getLocalPart() == "package-version")))
                {
                    checkUnknownAttribute(n);
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkChildren(child => child is XSLAccept || child is XSLOverride, "Only xsl:accept and xsl:override are allowed within xsl:use-package");
        }

        /// <summary>Exclude the children from validation as part of this element: the declarations within xsl:override are validated as declarations of their own.</summary>
        public override void validateSubtree(ComponentDeclaration decl, bool excludeStylesheet)
        {
            // Only this element's own attributes and checks are processed here; the xsl:accept
            // children are processed in index.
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
