/*
 * Turns an XSD any element from a schema document into an ElementWildcard. prepareAttributes
 * creates the wildcard and checks which attributes the parent's kind permits. It then fills in
 * allowed and disallowed namespaces, disallowed names, occurrence limits and processContents.
 * validate reports the XSD 1.1-only attributes when the compiler is set to another language
 * version. isProcessName is also used by XSDAnyAttribute.
 */
using System;
using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// XSD 1.1 element wildcard element appearing in the schema document, still in source form.
    /// </summary>

    public class XSDAny : AnnotationParent
    {
        // We create a schema component representation of this component

        /*@NotNull*/
        private ElementWildcard wildcard;

        public XSDAny()
        { }


        /// <summary>
        /// Register any attributes specific to this instruction
        /// </summary>

        protected internal override void prepareAttributes()
        {
            // A new wildcard is created on every call, so getElementWildcard returns null before
            // prepareAttributes has run.
            wildcard = new ElementWildcard((EnterpriseConfiguration)getConfiguration());
            wildcard.setLocator(this);
            AttributeMap atts = attributes();
            string att;

            // Inside openContent or defaultOpenContent, minOccurs and maxOccurs are not permitted.
            if (getParent() is XSDDefaultOpenContent || getParent() is XSDOpenContent)
            {
                string[] permittedAtts3 = { "id", "namespace", "notNamespace", "notQName", "processContents" };
                allowAttributes(atts, permittedAtts3);
            }
            else
            {
                string[] permittedAtts4 = { "id", "maxOccurs", "minOccurs", "namespace", "notNamespace", "notQName", "processContents" };
                allowAttributes(atts, permittedAtts4);
            }

            // namespace and notNamespace are mutually exclusive
            checkMutuallyExclusiveAttributes("namespace", "notNamespace");

            att = atts.getValue(NamespaceUri.NULL, "namespace");
            if (att != null)
            {
                // After the exclusivity check, namespace and notNamespace are still each applied
                // if present, both to the same inner wildcard.
                processAllowedNamespaces(att, wildcard.getWildcard());
            }
            att = atts.getValue(NamespaceUri.NULL, "notNamespace");
            if (att != null)
            {
                processDisallowedNamespaces(att, wildcard.getWildcard());
            }
            att = atts.getValue(NamespaceUri.NULL, "notQName");
            if (att != null)
            {
                processDisallowedQNames(att, wildcard.getWildcard());
            }
            att = atts.getValue(NamespaceUri.NULL, "maxOccurs");
            if (att != null)
            {
                int max = processMaxOccurs(att);
                wildcard.setMaxOccurs(max);
            }
            att = atts.getValue(NamespaceUri.NULL, "minOccurs");
            if (att != null)
            {
                int min = processMinOccurs(att);
                wildcard.setMinOccurs(min);
            }

            // minO holds the wildcard's maximum. A value of -1 skips the comparison; otherwise,
            // for example, minOccurs 3 with maxOccurs 2 is reported. If only one of the two
            // attributes was given, the other keeps the wildcard's initial value.
            int minO = wildcard.getMaxOccurs();
            if (minO != -1)
            {
                if (wildcard.getMinOccurs() > minO)
                {
                    error("maxOccurs must not be less than minOccurs");
                }
            }

            att = atts.getValue(NamespaceUri.NULL, "processContents");
            if (att != null)
            {
                // Only the exact strings lax, skip and strict are accepted; any other value, such
                // as Strict, is reported as invalid.
                if (isProcessName(att))
                {
                    wildcard.getWildcard().setProcessContents(att);
                }
                else
                {
                    invalidAttributeValue("processContents", att, null);
                }
            }

            processId();
        }

        public override void validate(SchemaCompiler compiler)
        {
            base.validate(compiler);
            // prepareAttributes accepts notNamespace and notQName under any version; they are
            // rejected only here, by checking the compiler's language version.
            if (getAttributeValue(NamespaceUri.NULL, "notNamespace") != null && compiler.getLanguageVersion() != SchemaCompiler.LanguageVersion.XSD11)
            {
                error("The notNamespace attribute requires XSD 1.1 to be enabled");
            }
            if (getAttributeValue(NamespaceUri.NULL, "notQName") != null && compiler.getLanguageVersion() != SchemaCompiler.LanguageVersion.XSD11)
            {
                error("The notQName attribute requires XSD 1.1 to be enabled");
            }
        }


        /*@Nullable*/
        public ElementWildcard getElementWildcard()
        {
            return wildcard;
        }

        protected internal static bool isProcessName(string name)
        {
            // The comparison is case-sensitive, and null matches none of the three names.
            return "lax".Equals(name) || "skip".Equals(name) || "strict".Equals(name);
        }


    }

}
