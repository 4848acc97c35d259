/*
 * Turns an XSD anyAttribute element from a schema document into an AttributeWildcard, the same way
 * XSDAny does for elements but with no occurrence limits. prepareAttributes creates the wildcard
 * and applies namespace, notNamespace, notQName and processContents. validate rejects notNamespace
 * unless the compiler is set to XSD 1.1.
 */
using System;
using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// XSD 1.1 attribute wildcard element appearing in the schema document, still in source form.
    /// </summary>

    public class XSDAnyAttribute : AnnotationParent
    {
        // We create a schema component representation of this component

        /*@NotNull*/
        private AttributeWildcard wildcard;

        public XSDAnyAttribute()
        { }


        /// <summary>
        /// Register any attributes specific to this instruction
        /// </summary>

        protected internal override void prepareAttributes()
        {
            // A new wildcard is created on each call, so getWildcard returns null before this has
            // run.
            wildcard = new AttributeWildcard((EnterpriseConfiguration)getConfiguration());
            wildcard.setLocator(this);
            AttributeMap atts = attributes();

            string[] permittedAtts1 = { "id", "namespace", "notNamespace", "notQName", "processContents" };
            allowAttributes(atts, permittedAtts1);

            // namespace and notNamespace are mutually exclusive
            checkMutuallyExclusiveAttributes("namespace", "notNamespace");

            string att;
            att = atts.getValue(NamespaceUri.NULL, "namespace");
            if (att != null)
            {
                // The exclusivity check reports the pair, but each attribute that is present is
                // still applied to the inner wildcard.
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

            att = atts.getValue(NamespaceUri.NULL, "processContents");
            if (att != null)
            {
                // Uses the same case-sensitive test as XSDAny, so only lax, skip and strict pass.
                if (XSDAny.isProcessName(att))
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
            // Only notNamespace is checked against the compiler's language version here.
            if (getAttributeValue(NamespaceUri.NULL, "notNamespace") != null && compiler.getLanguageVersion() != SchemaCompiler.LanguageVersion.XSD11)
            {
                error("The notNamespace attribute requires XSD 1.1 to be enabled");
            }
        }


        /*@Nullable*/
        public AttributeWildcard getWildcard()
        {
            return wildcard;
        }


    }

}
