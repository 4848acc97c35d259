/*
 * Handles xs:include by reading the named schema document for the including document's target
 * namespace and keeping its schema in includedSchema. A document already known to the compiler at
 * the same absolute URI is reused. Otherwise the source is located, checked against recursive
 * reading, read with this element as the referrer and marked as read. Not-found failures warn and
 * fall back to an empty SingleNamespaceSchema, while other read failures are reported and
 * rethrown.
 */
using System;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDInclude : AnnotationParent
    {
        private PreparedSchema includedSchema;

        public XSDInclude() {}


        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = {"id", "schemaLocation"};
            allowAttributes(atts, permitted);

            processId();
            string schemaLoc = atts.getValue(NamespaceUri.NULL, "schemaLocation");
            if (schemaLoc == null) {
                missingAttribute("schemaLocation");
                return;
            }

            SchemaCompiler schemaCompiler = getXSDSchemaElement().getSchemaCompiler();
            string baseURI = getBaseURI();

            try {
                // Reuses a document already read at this absolute URI for the including document's
                // target namespace; a malformed URI falls through to the normal lookup.
                string abs = ResolveURI.makeAbsolute(schemaLoc, baseURI).ToString();
                XSDSchemaElement inc = schemaCompiler
                    .getExistingSchemaDocument(abs, getXSDSchemaElement().getTargetNamespace());
                if (inc != null) {
                    this.includedSchema = inc.getSchema();
                    return;
                }
            } catch (UriFormatException) {
            }

            Source source = null;
            try {
                source = SchemaReader.getSource(getBaseURI(), schemaLoc, schemaCompiler, null);
            } catch (SchemaException err) {
                handleSchemaException(schemaLoc, err);
            }

            if (source == null) {
                warning("Failed to locate included schema document " + schemaLoc);
                includedSchema = new SingleNamespaceSchema(getConfiguration(), NamespaceUri.NULL);
                return;
            }

            // A document that is still being read is skipped with a warning, and includedSchema
            // stays unset.
            if (schemaCompiler.isBeingRead(source.getSystemId())) {
                // Can't read recursively
                warning("Module " + source.getSystemId() + " includes itself recursively");
                return;
            }

            try {
                getSchemaNodeFactory().getPipelineConfiguration();
                SchemaDocument schema = SchemaReader.read(source, schemaCompiler, this);
                if (schema.isCompiledSchemaDocument()) {
                    throw new SchemaException("xs:include cannot use a pre-compiled SCM schema document");
                }
                XSDSchemaElement includedDoc = schema.getXSDSchemaElement();
                // The included document is linked back to this element, and markAsRead records it
                // against its system id.
                includedDoc.setReferrer(this);
                includedSchema = includedDoc.getSchema();
                schemaCompiler.markAsRead(source.getSystemId(), includedDoc);
            } catch (SchemaException ex) {
                handleSchemaException(schemaLoc, ex);
            }
        }

        /// <summary>
        /// Rethrows err unless its cause is recognised as a missing file.
        /// </summary>
        private void handleSchemaException(string schemaLocation, SchemaException err)
        {
            Exception cause = err.getException();
            if (cause != null && isFileNotFoundException(cause)) {
                warning("Included schema document " + schemaLocation + " cannot be located: " +
                        cause.GetType().Name + " (" + cause.Message + ")");
                includedSchema = new SingleNamespaceSchema(getConfiguration(), NamespaceUri.NULL);
                return;
            }
            error("Failed to process included schema document " + schemaLocation);
            throw err;
        }

        /// <summary>
        /// Recognises a missing file only by a message starting with Failed to load; other causes,
        /// whatever their type, are not matched.
        /// </summary>
        public static bool isFileNotFoundException(Exception cause)
        {
            return cause.Message.StartsWith("Failed to load");
        }

        public PreparedSchema getIncludedSchema()
        {
            return includedSchema;
        }
    }
}
