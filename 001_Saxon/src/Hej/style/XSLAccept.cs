namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// xsl:accept (within xsl:use-package) and, as a subclass, xsl:expose (at the top level of a
    /// package): the visibility given to components of the kinds and names listed.
    /// </summary>
    public class XSLAccept : StyleElement
    {
        /// <summary>
        /// -1 means unset or invalid, 0 means the wildcard "*", and any other value is the
        /// fingerprint of the component kind.
        /// </summary>
        private int kind = -1;
        private readonly List<StructuredQName> names = new List<StructuredQName>();
        private readonly List<int> arities = new List<int>();
        private bool allNames;
        private Visibility visibility = Visibility.PRIVATE;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLUsePackage;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                string value = Whitespace.trim(att.getValue());
                // Attributes in any namespace map to "" and go to checkUnknownAttribute.
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "component":
                        kind = value switch
                        {
                            "template" => StandardNames.XSL_TEMPLATE,
                            "function" => StandardNames.XSL_FUNCTION,
                            "variable" => StandardNames.XSL_VARIABLE,
                            "attribute-set" => StandardNames.XSL_ATTRIBUTE_SET,
                            "mode" => StandardNames.XSL_MODE,
                            "*" => 0,
                            _ => -1
                        };
                        if (kind == -1)
                        {
                            invalidAttribute("component", "template, function, variable, attribute-set, mode or *");
                        }
                        break;
                    case "names":
                        foreach (string s in value.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (s == "*")
                            {
                                allNames = true;
                            }
                            else
                            {
                                int hash = s.IndexOf('#');
                                // names and arities are parallel lists: entry i of each describes
                                // the same token, so "f#2" gives name f with arity 2.
                                names.Add(makeQName(hash < 0 ? s : s.Substring(0, hash), "XTSE0020", "names"));
                                // -1 means any arity.
                                arities.Add(hash < 0 ? -1 : int.Parse(s.Substring(hash + 1)));
                            }
                        }
                        break;
                    case "visibility":
                        visibility = interpretVisibilityValue(value, true);
                        break;
                    default:
                        checkUnknownAttribute(n);
                        break;
                }
            }
            // Presence is tested on the attribute itself, so an invalid component value is not
            // reported again as absent.
            if (getAttributeValue(NamespaceUri.NULL, "component") == null)
            {
                reportAbsence("component");
            }
        }

        /// <summary>The visibility this element gives a component of the kind and name, or null if it does not list it.</summary>
        public Visibility? getVisibilityOf(int componentKind, StructuredQName name) =>
            (kind == 0 || kind == componentKind) && (allNames || names.Contains(name)) ? visibility : (Visibility?)null;

        /// <summary>
        /// Each name listed (not a wildcard) must match a component of the used package (XTSE3030) whose visibility
        /// allows the one given here (XTSE3040): a final component cannot become public, an abstract one only stays abstract or is hidden.
        /// </summary>
        public void checkAgainst(List<(SymbolicName name, Visibility visibility)> components)
        {
            for (int i = 0; i < names.Count; i++)
            {
                // The index is copied into a local that the lambda captures.
                int n = i;
                List<(SymbolicName name, Visibility visibility)> matched = components.FindAll(c => (kind == 0 || kind == c.name.getComponentKind())
                    && c.name.getComponentName().Equals(names[n]) && (arities[n] < 0 || c.name is SymbolicName.F f && f.getArity() == arities[n]));
                if (matched.Count == 0)
                {
                    compileError("No component " + names[i].getDisplayName() + " in the used package matches xsl:accept", "XTSE3030");
                }
                foreach ((SymbolicName name, Visibility v) in matched)
                {
                    // Hiding is always allowed. Otherwise a final component cannot be made public,
                    // and an abstract one must stay abstract.
                    if (visibility != Visibility.HIDDEN && (v == Visibility.FINAL && visibility == Visibility.PUBLIC || v == Visibility.ABSTRACT && visibility != Visibility.ABSTRACT))
                    {
                        compileError("The " + v.ToString().ToLowerInvariant() + " component " + name + " cannot be accepted as " + visibility.ToString().ToLowerInvariant(), "XTSE3040");
                    }
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is XSLUsePackage))
            {
                compileError("xsl:accept must be a child of xsl:use-package", "XTSE0010");
            }
            checkEmpty();
        }
    }
}
