/*
 * Handles an xs:override element in a schema document. prepareAttributes loads the referenced
 * schema document, moves a no-namespace target into the overriding namespace, and builds a
 * replacement schema by applying the override transformation to the target's tree. validate checks
 * that the children are only named components and annotations, and that no name is overridden
 * twice per kind. postValidate sets each overriding component's redefinition level one above its
 * original, then merges the replacement schema into the owning schema. The three fields carry
 * results from prepareAttributes to the later phases, and a null originalSchema makes both later
 * phases do nothing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Impl.Helpers;
using Saxon.Hej;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.schema.sdoc
{

	public class XSDOverride : SchemaElement
	{

		/// <summary>
		/// Schema built from the overridden document before the override is applied; postValidate
		/// reads the original redefinition levels from it. It stays null if nothing was loaded, is
		/// reset to null on a namespace conflict, and is an empty no-namespace schema when the
		/// document could not be found.
		/// </summary>
		private SingleNamespaceSchema originalSchema;
		private SchemaDocument originalSchemaDocument;
		/// <summary>
		/// Schema built from the transformed target tree; postValidate copies it into the owning
		/// schema. It stays null when the target was already being read or could not be found.
		/// </summary>
		private SingleNamespaceSchema replacementSchema;




		public XSDOverride() : base()
		{
		}
        protected internal override void prepareAttributes()
        {
            if (getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() == Configuration.XSD10)
            {
                error("The xs:override element requires XSD 1.1 to be enabled");
            }
            AttributeMap atts = attributes();
            string[] allowed = { "id", "schemaLocation" };
            allowAttributes(atts, allowed);
            processId();

            // schemaLocation is read with no namespace. If it is absent, the element is reported
            // and nothing is loaded, so both schemas stay null and validate and postValidate
            // return early.
            string schemaLocation = atts.getValue(NamespaceUri.NULL, "schemaLocation");
            if (schemaLocation == null)
            {
                missingAttribute("schemaLocation");
                return;
            }

            string baseURI = getBaseURI();
            SchemaCompiler sc = getXSDSchemaElement().getSchemaCompiler();

            // The location is resolved against this element's base URI. A system ID is required
            // because it forms the re-entry key below and the lookup of documents that are already
            // loaded.
            Saxon.Ejavax.xml.transform.Source source = SchemaReader.getSource(baseURI, schemaLocation, sc, null);
            if (source == null || source.getSystemId() == null)
            {
                throw new SchemaException("The xsl:override/@schemaLocation resolves to a source with no known system ID");
            }

            // detect self-inclusions like A includes B, B overrides A
            string key = source.getSystemId() + "?referrer=" + baseURI + ";index=" + Navigator.getNumberSimple(this, null);
            // The key combines the target's system ID, this document's base URI and the number
            // Navigator.getNumberSimple gives this element, for example
            // "b.xsd?referrer=a.xsd;index=2". Overrides of one target from different places
            // therefore get different keys. Only this override met again while its target is still
            // being read counts as a cycle, and it is abandoned quietly with replacementSchema
            // left null.
            if (sc.isBeingRead(key))
            {
                replacementSchema = null;
                return;
            }
            // The key is registered under the overriding document's target namespace before the
            // target is built, so a nested read that comes back to this override finds it.
            sc.setBeingRead(getXSDSchemaElement().getTargetNamespace(), key);

            // A document already loaded by another route is rejected here rather than built a
            // second time with the overrides applied.
            if (sc.getExistingSchemaDocument(source.getSystemId(), getXSDSchemaElement().getTargetNamespace()) != null)
            {
                error("Saxon can't handle overriding of a schema document that has already been loaded by a different route");
            }
            else
            {
                try
                {
                    SchemaDocument target = SchemaReader.buildSchemaDocument(source, sc, this);
                    originalSchemaDocument = target;
                    originalSchema = target.getXSDSchemaElement().getSchema();
                    NamespaceUri targetNS = target.getXSDSchemaElement().getTargetNamespace();
                    // If the two namespaces are equal, processing goes straight on to the override
                    // transformation.
                    if (!getSchema().getTargetNamespace().Equals(targetNS))
                    {
                        // A target without a namespace is a chameleon. Its tree is rewritten into
                        // the overriding namespace, and both original fields are replaced with the
                        // rewritten version, so levels are later read from the adapted components.
                        if (targetNS.isEmpty())
                        {
                            // change the targetNamespace attribute of the schema element. But the schema element is immutable,
                            // so change the DOM instead
                            target = sc.doChameleonTransformation(target.getDocument().getRootNode(), this);
                            originalSchemaDocument = target;
                            originalSchema = target.getXSDSchemaElement().getSchema();
                            // check for validity again
                            XSDSchemaElement sde = target.getXSDSchemaElement();
                            // The rewritten tree has its attributes and subtree processed again. A
                            // failure here only produces warning SXSD1017, and processing goes on.
                            try
                            {
                                sde.processAllAttributes();
                                sde.validateSubtree(sc);
                            }
                            catch (SchemaException e)
                            {
                                sc.warning(
                                        "The target of the xs:override is not a valid schema", "SXSD1017", this);
                            }
                        }
                        else
                        {
                            // A different non-empty namespace cannot be overridden. originalSchema
                            // is cleared so validate and postValidate skip, although the
                            // replacement is still built below.
                            error("The targetNamespace of the overridden schema document differs from that of the overriding schema document");
                            originalSchema = null;
                        }
                    }
                    // The override transformation runs on the target tree, which may have been
                    // chameleon-adapted. Its result needs its schema element processed and
                    // validated before that schema is taken as the replacement.
                    SchemaDocument newTarget = sc.doOverrideTransformation(target.getDocument().getRootNode(), this);
                    XSDSchemaElement replacementElement = newTarget.getXSDSchemaElement();
                    replacementElement.processAllAttributes();
                    replacementElement.validateSubtree(sc);
                    replacementSchema = replacementElement.getSchema();

                }
                catch (SchemaException e)
                {
                    // Only an I/O cause is tolerated. A missing target gives a warning and an
                    // empty no-namespace original, so validate still checks the children, while
                    // postValidate skips because replacementSchema stays null. Any other
                    // SchemaException propagates.
                    if (e.getException() is IOException)
                    {
                        warning("Failed to locate overridden schema document " + schemaLocation);
                        originalSchema = new SingleNamespaceSchema((EnterpriseConfiguration)getConfiguration(), NamespaceUri.NULL);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public SingleNamespaceSchema getReplacementSchema()
		{
			return replacementSchema;
		}

		public SingleNamespaceSchema getOriginalSchema()
		{
			return originalSchema;
		}

		public SchemaDocument getOriginalSchemaDocument()
		{
			return originalSchemaDocument;
		}



        public override void validate(SchemaCompiler compiler)
        {

            // Unlike the check in prepareAttributes, this one returns, so under XSD 1.0 no child
            // checks are made.
            if (compiler.getLanguageVersion() == Configuration.XSD10)
            {
                error("xs:override requires XML Schema 1.1 to be enabled");
                return;
            }

            // originalSchema is null when nothing was loaded or the namespaces conflicted, and the
            // children are then not checked.
            if (originalSchema == null)
            {
                return;
            }

            // There is one set per kind of component, keyed on the name attribute, and HashSet.Add
            // returning false marks a repeat. Complex and simple types share a set, so a
            // complexType and a simpleType both named "T" also clash. Children without a name are
            // not recorded.
            HashSet<string> typesOverridden = new HashSet<string>();
            HashSet<string> attributeGroupsOverridden = new HashSet<string>();
            HashSet<string> groupsOverridden = new HashSet<string>();
            HashSet<string> elementsOverridden = new HashSet<string>();
            HashSet<string> attributesOverridden = new HashSet<string>();
            HashSet<string> notationsOverridden = new HashSet<string>();
            foreach (NodeInfo node in children())

            {
                int fingerprint = node.getFingerprint();
                switch (fingerprint)
                {
                    case StandardNames.XS_ATTRIBUTE: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !attributesOverridden.Add(name))
                        {
                            error("Attempting to override the same attribute declaration more than once");
                        }

                        break;
                    }
                    case StandardNames.XS_ELEMENT: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !elementsOverridden.Add(name))
                        {
                            error("Attempting to override the same element declaration more than once");
                        }

                        break;
                    }
                    case StandardNames.XS_ATTRIBUTE_GROUP: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !attributeGroupsOverridden.Add(name))
                        {
                            error("Attempting to override the same attribute group more than once");
                        }

                        break;
                    }
                    case StandardNames.XS_COMPLEX_TYPE:
                    case StandardNames.XS_SIMPLE_TYPE: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !typesOverridden.Add(name))
                        {
                            error("Attempting to override the same type more than once");
                        }

                        break;
                    }
                    case StandardNames.XS_GROUP: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !groupsOverridden.Add(name))
                        {
                            error("Attempting to override the same named model group more than once");
                        }

                        break;
                    }
                    case StandardNames.XS_NOTATION: {
                        string name = node.getAttributeValue(NamespaceUri.NULL, "name");
                        if (name != null && !notationsOverridden.Add(name))
                        {
                            error("Attempting to override the same notation declaration more than once");
                        }

                        break;
                    }
                    // Annotations are allowed. Any other child, such as xs:include, is reported by
                    // illegalElement.
                    case StandardNames.XS_ANNOTATION:
                        break;
                    default:
                        illegalElement(node);
                        break;
                }
            }

        }
        public override void postValidate(SchemaCompiler compiler)
        {

            // Both schemas are needed: the original for the levels, the replacement for the merge.
            if (originalSchema == null || replacementSchema == null)
            {
                return;
            }
            foreach (NodeInfo node in children())
            {
                int fingerprint = node.getFingerprint();
                switch (fingerprint)
                {
                    case StandardNames.XS_ATTRIBUTE: {

                        // Each child is cast to the element class that matches its fingerprint,
                        // and a null declaration is skipped. A component found under the same name
                        // in the original gets the original's level plus one: level 0 gives 1, and
                        // an original already at level 1 gives 2. Names not in the original are
                        // left unchanged.
                        AttributeDecl newDecl = ((XSDAttribute)node).getAttributeDeclaration();
                        if (newDecl != null)
                        {
                            AttributeDecl originalDecl = (AttributeDecl)originalSchema.getAttributeDecl(newDecl.getComponentName());
                            if (originalDecl != null)
                            {
                                newDecl.setRedefinitionLevel(originalDecl.getRedefinitionLevel() + 1);
                            }

                        }

                        break;
                    }
                    case StandardNames.XS_ATTRIBUTE_GROUP: {

                        AttributeGroupDecl newDecl = ((XSDAttributeGroup)node).getAttributeGroupDecl();
                        if (newDecl != null)
                        {
                            AttributeGroupDecl originalDecl = originalSchema.getAttributeGroup(newDecl.getAttributeGroupName());
                            if (originalDecl != null)
                            {
                                newDecl.setRedefinitionLevel(originalDecl.getRedefinitionLevel() + 1);
                            }
                        }

                        break;
                    }
                    case StandardNames.XS_COMPLEX_TYPE: {

                        UserComplexType newDecl = ((XSDComplexType)node).getComplexType();
                        if (newDecl != null)
                        {
                            // Complex types are looked up among all types with getType, while
                            // simple types below use getSimpleType.
                            SchemaType originalDecl = originalSchema.getType(newDecl.getTypeName());
                            if (originalDecl != null)
                            {
                                newDecl.setRedefinitionLevel(originalDecl.getRedefinitionLevel() + 1);
                            }
                        }

                        break;
                    }
                    case StandardNames.XS_SIMPLE_TYPE: {

                        SimpleTypeDefinition newDecl;
                        // If the simple type definition cannot be obtained, the error is reported
                        // and the method ends at once. Later children get no levels, and the
                        // replacement schema is not merged.
                        try
                        {
                            newDecl = ((XSDSimpleType)node).getSimpleTypeDefinition();
                        }
                        catch (SchemaException e)
                        {
                            error(e.Message);
                            return;
                        }

                        if (newDecl != null)
                        {
                            SimpleType originalDecl = originalSchema.getSimpleType(newDecl.getTypeName());
                            if (originalDecl != null)
                            {
                                newDecl.setRedefinitionLevel(originalDecl.getRedefinitionLevel() + 1);
                            }
                        }

                        break;
                    }
                    case StandardNames.XS_ELEMENT: {
                        ElementDecl newDecl = ((XSDElement)node).getElementDeclaration();
                        if (newDecl != null)
                        {
                            ElementDecl originalDecl = (ElementDecl)originalSchema.getElementDecl(newDecl.getComponentName());
                            if (originalDecl != null)
                            {
                                newDecl.setRedefinitionLevel(originalDecl.getRedefinitionLevel() + 1);
                            }
                        }

                        break;
                    }
                    case StandardNames.XS_GROUP: {

                        ModelGroupDefinition newDecl = ((XSDGroup)node).getGroupDeclaration();
                        if (newDecl != null)
                        {
                            ModelGroupDefinition originalDecl = originalSchema.getGroup(newDecl.getModelGroupName());
                            if (originalDecl != null)
                            {
                                newDecl.setRedefinitionLevel(originalDecl.getRedefinitionLevel() + 1);
                            }
                        }

                        break;
                    }
                    case StandardNames.XS_NOTATION: {

                        Notation newDecl = ((XSDNotation)node).getNotation();
                        if (newDecl != null)
                        {
                            Notation originalDecl = originalSchema.getNotation(newDecl.getNotationName());
                            if (originalDecl != null)
                            {
                                newDecl.setRedefinitionLevel(originalDecl.getRedefinitionLevel() + 1);
                            }
                        }

                        break;
                    }
                }
            }

            if (replacementSchema != null)
            {
                // The merge happens after the loop, so it runs only when every child was handled
                // without the early return.
                replacementSchema.copyTo(getSchema(), compiler);
            }
        }
	}

}
