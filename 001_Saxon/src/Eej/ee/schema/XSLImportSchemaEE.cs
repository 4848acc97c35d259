/*
 * Turns an xsl:import-schema declaration into a schema Source for the schema compiler. asSource
 * first tries a schema already preloaded for the declaration's role that covers the target
 * namespace, then checks the enterprise XSLT license, then looks for an inline xs:schema child.
 * Failing that, it maps the XML, XSI and fn namespaces to built-in precompiled schemas, or
 * resolves schema-location into a source that must have the target namespace. Schema errors become
 * compile errors and yield null.
 */
using System;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Hej.z;
using Saxon.Hej.str;

namespace Saxon.Eej.ee.schema
{
    public class XSLImportSchemaEE : XSLImportSchema
    {
        /// <summary>
        /// The namespace attribute is trimmed, and an absent attribute gives the empty string,
        /// which stands for no target namespace.
        /// </summary>
        public string getTargetNamespace() =>
            Whitespace.trim(getAttributeValue(NamespaceUri.NULL, "namespace")) ?? "";

        public Saxon.Ejavax.xml.transform.Source asSource(SchemaCompiler schemaCompiler) {
            try
            {
                String schemaLocation = Whitespace.trim(getAttributeValue(
                        NamespaceUri.NULL, "schema-location"));
                String tns = getTargetNamespace();
                string role = getSchemaRole();
                // A null role is replaced by the empty string, so the preloaded-schema lookup
                // below always gets a non-null role.
                if (role == null) {
                    role = "";
                }
                Configuration config = getConfiguration();
                NamespaceUri targetNamespace = NamespaceUri.of(tns);
                Schema preLoadedSchema = getCompilation().getCompilerInfo().getPreLoadedSchema(role);
                // This test comes before the license check, so a matching preloaded schema is
                // returned without any license being checked.
                if (preLoadedSchema != null && preLoadedSchema.includesTargetNamespace(targetNamespace)) {
                    return new PrecompiledSchemaSource(preLoadedSchema);
                }
                try {
                    config.checkLicensedFeature(
                            Configuration.LicenseFeature.ENTERPRISE_XSLT, "xsl:import-schema", getPackageData().getLocalLicenseId());
                } catch (LicenseException e) {
                    // A license failure is reported as static error XTSE1650, located at this
                    // element.
                    throw new XPathException(e).withErrorCode("XTSE1650").withLocation(this);
                }
                NodeInfo inlineSchema = null;
                foreach (NodeInfo child in children()) {
                    // Each child after the first triggers this error, so at most one inline schema
                    // is accepted without error.
                    if (inlineSchema != null) {
                        compileError(getDisplayName() + " must not have more than one child element");
                    }
                    inlineSchema = child;
                    if (inlineSchema.getFingerprint() != StandardNames.XS_SCHEMA) {
                        compileError("The only child element permitted for " + getDisplayName() + " is xs:schema");
                    }
                    if (schemaLocation != null) {
                        compileError("The schema-location attribute must be absent if an inline schema is present", "XTSE0215");
                    }
                    // With no namespace attribute, the inline schema's own targetNamespace is
                    // used. Otherwise the two must be equal: namespace="urn:a" with no
                    // targetNamespace gives ctns null, Equals fails, and XTSE0215 is raised.
                    if (tns.Length == 0) {
                        tns = inlineSchema.getAttributeValue(NamespaceUri.NULL, "targetNamespace");
                        if (tns == null) {
                            tns = "";
                        }
                    } else {
                        String ctns = inlineSchema.getAttributeValue(NamespaceUri.NULL, "targetNamespace");
                        if (!tns.Equals(ctns)) {
                            compileError("Target namespace of inline schema does not match the namespace attribute of xsl:import-schema", "XTSE0215");
                        }
                    }
                    targetNamespace = NamespaceUri.of(tns);
                }
                if (inlineSchema != null) {
                    return ((NodeInfo) inlineSchema).asActiveSource();
                } else {

                    // For these three namespaces the built-in schema is used even when a
                    // schema-location is given. For any other namespace, no location means nothing
                    // is imported and null is returned.
                    switch (tns) {
                        case NamespaceConstant.XML:
                            return new PrecompiledSchemaSource(((EnterpriseConfiguration)config).getSchemaForXmlNamespace());
                        case NamespaceConstant.SCHEMA_INSTANCE:
                            return new PrecompiledSchemaSource(((EnterpriseConfiguration)config).getSchemaForXsiNamespace());
                        // we preload fn: because it contains extension types such as xs:numeric
                        case NamespaceConstant.XPATH_FUNCTIONS:
                            return new PrecompiledSchemaSource(((EnterpriseConfiguration)config).getSchemaForFnNamespace());
                        default:
                            if (schemaLocation == null) {
                                return null;
                            }
                            break;
                    }

                    // The location is resolved against this element's base URI.
                    Source source = SchemaReader.getSource(getBaseURI(), schemaLocation, schemaCompiler, targetNamespace);
                    if (source == null) {
                        return null;
                    }

                    // If a schema URI is supplied, then the content of the schema document identified by that URI must
                    // be an xs:schema element that has that same URI as its target namespace.
                    AugmentedSource a = AugmentedSource.makeAugmentedSource(source);
                    // Requiring the target namespace makes loading fail if the document's
                    // xs:schema declares a different one.
                    a.setRequiredTargetNamespace(targetNamespace);
                    return a;
                }
            } catch (SchemaException e) {
                // Errors that carry no code are reported as XTSE0220. Otherwise the schema error's
                // own code is kept.
                if (e.getErrorCodeQName() == null) {
                    compileError(e.Message, "XTSE0220");
                } else {
                    compileError(new XPathException(e.Message).withErrorCode(e.getErrorCodeQName()).withLocation(this));
                }

                return null;
            }
        }
    }
}
