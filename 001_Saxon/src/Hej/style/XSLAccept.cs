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
        private int kind = -1;
        private readonly List<StructuredQName> names = new List<StructuredQName>();
        private bool allNames;
        private Visibility visibility = Visibility.PRIVATE;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLUsePackage;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                string value = Whitespace.trim(att.getValue());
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
                                names.Add(makeQName(s.Contains("#") ? s.Substring(0, s.IndexOf('#')) : s, "XTSE0020", "names"));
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
            if (getAttributeValue(NamespaceUri.NULL, "component") == null)
            {
                reportAbsence("component");
            }
        }

        /// <summary>The visibility this element gives a component of the kind and name, or null if it does not list it.</summary>
        public Visibility? getVisibilityOf(int componentKind, StructuredQName name) =>
            (kind == 0 || kind == componentKind) && (allNames || names.Contains(name)) ? visibility : (Visibility?)null;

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
