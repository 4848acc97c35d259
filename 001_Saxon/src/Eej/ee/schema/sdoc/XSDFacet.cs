using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles a facet element of a simple type restriction (xs:length, xs:pattern, xs:enumeration,
    /// ..., saxon:distinct, saxon:order), building the Facet from its name and value attribute.
    /// </summary>
    public class XSDFacet : AnnotationParent
    {
        private Facet facet;

        public XSDFacet() { }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = { "fixed", "id", "value" };
            allowAttributes(atts, permitted);
            processId();

            string value = atts.getValue(NamespaceUri.NULL, "value");
            if (value == null)
            {
                missingAttribute("value");
                return;
            }
            try
            {
                // The element's local name picks the facet kind; the namespace context lets values
                // with prefixes be resolved.
                facet = Facet.makeFacet(getLocalPart(), value, (EnterpriseConfiguration)getConfiguration(), makeNamespaceContext());
                // Patterns are compiled here so regex warnings are reported against this element.
                if (facet is PatternFacet pattern)
                {
                    var warnings = new List<string>();
                    pattern.compile(warnings);
                    foreach (string w in warnings)
                    {
                        warning(w);
                    }
                }
            }
            catch (SchemaException err)
            {
                error(err.Message);
                // A null facet marks the element as in error, and getFacet then returns null.
                facet = null;
                return;
            }
            string fixedAtt = atts.getValue(NamespaceUri.NULL, "fixed");
            if (fixedAtt != null)
            {
                // Reached only once a facet was built.
                facet.setFixed(parseBooleanAttribute("fixed", fixedAtt));
            }
            facet.setMessage(atts.getValue(NamespaceUri.SAXON, "message"));
        }

        /// <summary>The facet, or null if the element was in error.</summary>
        public Facet getFacet() => facet;
    }
}
