namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;

    /// <summary>
    /// A stylesheet module (or, for an included module, the module including it) with its import
    /// precedence. Splicing the module gathers its top-level declarations, with those of the
    /// modules it includes in their place, after those of the modules it imports, which get
    /// lower precedences.
    /// </summary>
    public class StylesheetModule
    {
        protected readonly XSLModuleRoot sourceElement;
        private int precedence;
        private int minImportPrecedence;

        public StylesheetModule(XSLModuleRoot sourceElement)
        {
            this.sourceElement = sourceElement;
        }

        public XSLModuleRoot getSourceElement() => sourceElement;

        public int getPrecedence() => precedence;

        /// <summary>The lowest precedence of the modules this one imports (its own if none): the range xsl:apply-imports searches.</summary>
        public int getMinImportPrecedence() => minImportPrecedence;

        /// <summary>Add the declarations of this module and those it includes and imports to the list, numbering precedences from the counter.</summary>
        public void spliceIncludes(List<ComponentDeclaration> topLevel, ref int nextPrecedence)
        {
            minImportPrecedence = nextPrecedence;
            List<XSLModuleRoot> roots = new List<XSLModuleRoot>();
            gatherIncludes(sourceElement, roots);
            foreach (XSLModuleRoot root in roots)
            {
                foreach (NodeInfo child in root.children())
                {
                    if (child is XSLImport imp && imp.getIncludedStylesheet() is XSLModuleRoot imported)
                    {
                        new StylesheetModule(imported).spliceIncludes(topLevel, ref nextPrecedence);
                    }
                }
            }
            precedence = nextPrecedence++;
            addDeclarations(sourceElement, topLevel);
        }

        /// <summary>Add the declarations of a module root, with those of the modules it includes in place of the xsl:include.</summary>
        private void addDeclarations(XSLModuleRoot root, List<ComponentDeclaration> topLevel)
        {
            root.processAttributes();
            root.validate(null);
            foreach (NodeInfo child in root.children())
            {
                if (child is XSLInclude inc)
                {
                    if (inc.getIncludedStylesheet() is XSLModuleRoot included)
                    {
                        addDeclarations(included, topLevel);
                    }
                }
                else if (child is StyleElement se && !(se is XSLImport))
                {
                    topLevel.Add(new ComponentDeclaration(this, se));
                    topLevel.AddRange(se.children().OfType<XSLOverride>().SelectMany(o => o.children().OfType<StyleElement>())
                        .Select(overriding => new ComponentDeclaration(this, overriding)));
                }
            }
        }

        /// <summary>The module root and, in place, the roots of the modules it includes (transitively).</summary>
        private static void gatherIncludes(XSLModuleRoot root, List<XSLModuleRoot> roots)
        {
            roots.Add(root);
            foreach (NodeInfo child in root.children())
            {
                if (child is XSLInclude inc && inc.getIncludedStylesheet() is XSLModuleRoot included)
                {
                    gatherIncludes(included, roots);
                }
            }
        }
    }
}
