using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:selector and xs:field within an identity constraint: parses the restricted XPath
    /// of the xpath attribute into a pattern and builds the IdentitySelector or IdentityField.
    /// </summary>
    public class XSDFieldOrSelector : AnnotationParent
    {
        private FieldOrSelector component;

        public XSDFieldOrSelector() { }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = { "id", "xpath", "xpathDefaultNamespace" };
            allowAttributes(atts, permitted);
            processId();
            bool isField = getFingerprint() == StandardNames.XS_FIELD;

            string xpath = atts.getValue(NamespaceUri.NULL, "xpath");
            if (xpath == null)
            {
                missingAttribute("xpath");
                // After reporting, "." is used so a component is still built.
                xpath = ".";
            }
            component = isField ? new IdentityField(xpath) : new IdentitySelector(xpath);
            component.setLocator(this);

            // The element's own attribute overrides the schema-level xpathDefaultNamespace.
            string xpdn = atts.getValue(NamespaceUri.NULL, "xpathDefaultNamespace") ?? getXSDSchemaElement().getXPathDefaultNamespace();
            // ##defaultNamespace means the in-scope default namespace, NAMESPACE_TARGET the
            // schema's target namespace and NAMESPACE_LOCAL no namespace; any other value is taken
            // as the URI itself.
            NamespaceUri defaultNS = xpdn.Equals("##defaultNamespace") ? getURIForPrefix("", true)
                : xpdn.Equals(NAMESPACE_TARGET) ? getXSDSchemaElement().getTargetNamespace()
                : xpdn.Equals(NAMESPACE_LOCAL) ? NamespaceUri.NULL
                : NamespaceUri.of(xpdn);
            NamespaceResolver nsContext = makeNamespaceContext();
            component.setNamespaceContext(nsContext);
            component.setXPathDefaultNamespace(defaultNS);

            var env = new XPathStaticContext(this);
            env.setDefaultElementNamespace(defaultNS);
            env.setNamespaceResolver(nsContext);
            // The full XPath 3.1 language is allowed only when the any-xpath-version extension is
            // enabled; otherwise 2.0 is used.
            env.setXPathLanguageLevel(getXSDSchemaElement().getAllowedExtensions().Contains("any-xpath-version") ? 31 : 20);
            try
            {
                SelectionParser parser = new SelectionParser(env);
                // isField makes the parser apply the field grammar rather than the selector
                // grammar.
                Pattern pattern = parser.parseSelector(xpath, env, isField);
                component.setSelection(pattern);
                component.setSelectExpression(parser.getOptimizedExpression());
            }
            catch (XPathException err)
            {
                // After this error the component is left with no selection or select expression.
                error("Invalid " + (isField ? "field" : "selector") + " expression: " + err.Message);
            }
        }

        /// <summary>The selector built from an xs:selector element, else null.</summary>
        public IdentitySelector getIdentitySelector() => component as IdentitySelector;

        /// <summary>The field built from an xs:field element, else null.</summary>
        public IdentityField getIdentityField() => component as IdentityField;
    }
}
