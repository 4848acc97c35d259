/*
 * Handles an xs:redefine element. prepareAttributes resolves and reads the referenced schema
 * document into externalSchema. validate checks that the children are only types, groups,
 * attribute groups and annotations, with no name redefined twice, then deep-copies externalSchema
 * into redefinedSchema. postValidate copies that into the owning schema. A redefined document that
 * cannot be found becomes an empty no-namespace schema after a warning, and
 * XSDSchemaElement.postValidate also merges getRedefinedSchema for each xs:redefine child.
 */
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Impl.Helpers;
using Saxon.Hej;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
	public class XSDRedefine : SchemaElement
	{

		/// <summary>
		/// externalSchema stays null after a recursive reference or a document already loaded
		/// elsewhere, so validate and postValidate then do nothing.
		/// </summary>
		private SingleNamespaceSchema externalSchema;
		private SingleNamespaceSchema redefinedSchema;
		/// <summary>
		/// System ID of the read document's schema element; it stays null when nothing was read.
		/// </summary>
		private string externalSchemaDocumentURI;

		public XSDRedefine() : base()
		{
		}

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] allowed = { "id", "schemaLocation" };
            allowAttributes(atts, allowed);
            processId();

            string schemaLocation = atts.getValue(NamespaceUri.NULL, "schemaLocation");
            // Unlike xs:override, a missing schemaLocation abandons processing by throwing after
            // the report.
            if (schemaLocation == null)
            {
                missingAttribute("schemaLocation");
                throw new SchemaException("Processing abandoned");
            }
            string baseURI = getBaseURI();

            getSchemaNodeFactory().getPipelineConfiguration();
            SchemaCompiler sc = getXSDSchemaElement().getSchemaCompiler();
            Saxon.Ejavax.xml.transform.Source source = null;
            // A resolution failure goes to handleSchemaException, which either substitutes an
            // empty schema or rethrows. When it substitutes, source stays null and the next branch
            // handles that case too.
            try
            {
                source = SchemaReader.getSource(baseURI, schemaLocation, sc, null);
            }
            catch (SchemaException e)
            {
                handleSchemaException(schemaLocation, e);
            }
            // A null source is treated as a missing document, with a warning and an empty
            // no-namespace schema, so validate still checks the children.
            if (source == null)
            {
                warning("Failed to locate redefined schema document " + schemaLocation);
                externalSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), NamespaceUri.NULL);
            }

            if (source != null)
            {
                // detect self-inclusions like A includes B, B redefines A
                if (sc.isBeingRead(source.getSystemId()))
                {
                    error("The schema document " + source.getSystemId() + " includes or redefines itself recursively");
                    return;
                }

                if (sc.getExistingSchemaDocument(source.getSystemId(), getXSDSchemaElement().getTargetNamespace()) != null)
                {
                    error("Saxon can't handle redefinition of a schema document that has already been loaded by a different route");
                }
                else
                {
                    try
                    {
                        // The read document's schema element supplies both the schema and the URI
                        // returned by getExternalSchemaDocumentURI.
                        XSDSchemaElement included = SchemaReader.read(source, sc, this).getXSDSchemaElement();
                        externalSchema = included.getSchema();
                        externalSchemaDocumentURI = included.getSystemId();
                    }
                    catch (SchemaException e)
                    {
                        handleSchemaException(schemaLocation, e);
                    }
                }
            }
        }

        private void handleSchemaException(string schemaLocation, SchemaException e)
        {
            // Only a file-not-found cause, as judged by XSDInclude.isFileNotFoundException, is
            // downgraded to a warning. Anything else, including an exception with no inner cause,
            // is rethrown.
            if (e.getException() != null && XSDInclude.isFileNotFoundException(e.getException()))
            {
                warning("Failed to locate redefined schema document " + schemaLocation);
                externalSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), NamespaceUri.NULL);
            }
            else
            {
                throw e;
            }
        }

        public SingleNamespaceSchema getRedefinedSchema()
		{
			return redefinedSchema;
		}

		public SingleNamespaceSchema getExternalSchema()
		{
			return externalSchema;
		}

		public string getExternalSchemaDocumentURI()
		{
			return externalSchemaDocumentURI;
		}




        public override void validate(SchemaCompiler compiler)
        {
            if (externalSchema == null)
            {
                return;
            }
            // Only three kinds may be redefined. Complex and simple types share a set, so a name
            // must be unique across both, and unnamed children are skipped. Element, attribute,
            // notation and any other children go to illegalElement.
            HashSet<string> typesRedefined = new HashSet<string>();
            HashSet<string> groupsRedefined = new HashSet<string>();
            HashSet<string> attributeGroupsRedefined = new HashSet<string>();
            foreach (NodeInfo node in children())
            {
                int fingerprint = node.getFingerprint();
                switch (fingerprint)
                {
                    case StandardNames.XS_ATTRIBUTE_GROUP: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !attributeGroupsRedefined.Add(name))
                        {
                            error("Attempting to redefine the same attribute group more than once");
                        }

                        break;
                    }
                    case StandardNames.XS_COMPLEX_TYPE:
                    case StandardNames.XS_SIMPLE_TYPE: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !typesRedefined.Add(name))
                        {
                            error("Attempting to redefine the same type more than once");
                        }

                        break;
                    }
                    case StandardNames.XS_GROUP: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !groupsRedefined.Add(name))
                        {
                            error("Attempting to redefine the same named model group more than once");
                        }

                        break;
                    }
                    case StandardNames.XS_ANNOTATION:
                        break;
                    default:
                        illegalElement(node);
                        break;
                }
            }

            // The referenced schema document might be using redefine, in which case changes
            // are cumulative. So we deep-copy the external schema, to produce an effect that
            // matches the construct used in the source code, without picking up any
            // global changes made in the external schema document for reasons outside the
            // control of the schema that is to be the owner of the redefinitions
            redefinedSchema = new SingleNamespaceSchema(
                (EnterpriseConfiguration)externalSchema.getConfiguration(), externalSchema.getTargetNamespace());
            externalSchema.copyTo(redefinedSchema, compiler);
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            // redefinedSchema stays null when validate returned early, and nothing is merged then.
            if (redefinedSchema != null)
            {
                redefinedSchema.copyTo(getSchema(), compiler);
            }
        }
	}

}
