using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.@event;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;

/// <summary>
/// Serializer class used (instead of OutputStreamWriter) for outputting Schema components
/// </summary>

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Writes a compiled schema as scm: elements. Components are written once each, and any
    /// component first reached through getId is queued and written after the top-level ones, so
    /// every emitted id has a matching definition.
    /// </summary>
    public class SchemaModelSerializer 
    {

        private EnterpriseConfiguration config;
        private Receiver receiver;
        private ComplexContentOutputter cco;
        private LinkedList<SchemaComponent> pendingComponents = new LinkedList<SchemaComponent>();

        /// <summary>
        /// Counter behind the generated ids "C0", "C1", ... It only increases, so ids are unique
        /// within one serializer.
        /// </summary>
        private int nextComponent = 0;
        /// <summary>
        /// Identity-keyed, so two components that compare equal still get distinct ids.
        /// </summary>
        private IdentityHashMap<SchemaComponent, String> componentToIdMap = new IdentityHashMap<SchemaComponent, String>(200);
        /// <summary>
        /// Set of components already written (the value is unused). It stops a component queued by
        /// getId from being written a second time.
        /// </summary>
        private IdentityHashMap<SerializableSchemaComponent, String> serializedComponents = new IdentityHashMap<SerializableSchemaComponent, String>(200);
        private PreparedSchema schema;
        private bool topLevel;
        /// <summary>
        /// True between startElement and the first child or endElement. Attributes are only allowed
        /// while it is true.
        /// </summary>
        private bool inStartTag = false;

        private static readonly FingerprintedQName XML_BASE =
            new FingerprintedQName("xml", NamespaceUri.XML, "base", StandardNames.XML_BASE);


        /// <summary>
        /// Create a schema serializer for serializing a schema as an XML document
        /// </summary>
        /// <param name="schema">the schema to be serialized</param>
        /// <param name="out">the output destination</param>

        public SchemaModelSerializer(PreparedSchema schema, Receiver @out)
        {
            this.schema = schema;
            this.topLevel = true;
            config = (EnterpriseConfiguration)schema.getConfiguration();
            config.checkLicensedFeature(Saxon.Hej.Configuration.LicenseFeature.SCHEMA_VALIDATION, "schema processing", -1);
            // The namespace reducer comes before the checksum filter, so the checksum covers the
            // reduced namespace declarations that are actually written.
            Receiver r = new NamespaceReducer(@out);
            receiver = new CheckSumFilter(r);
            cco = new ComplexContentOutputter(receiver);
        }


        /// <summary>
        /// Create a schema serializer for serializing a schema as an ExpressionPresenter
        /// </summary>
        /// <param name="schema">the schema to be serialized</param>
        /// <param name="presenter">the output destination</param>
        /// <param name="topLevel">true if this is a top-level document (affects whether checksums are added)</param>

        public SchemaModelSerializer(PreparedSchema schema, ExpressionPresenter presenter, bool topLevel)
        {
            // This constructor never sets up a CheckSumFilter, so no checksum instructions are
            // added unless the presenter's receiver already is one.
            this.schema = schema;
            config = (EnterpriseConfiguration)schema.getConfiguration();
            config.checkLicensedFeature(Saxon.Hej.Configuration.LicenseFeature.SCHEMA_VALIDATION, "schema processing", -1);
            receiver = presenter.getReceiver();
            cco = presenter.getComplexContentOutputter();
            this.topLevel = topLevel;

        }


        public PreparedSchema getSchema()
        {
            return schema;
        }

        /// <summary>
        /// Serialize in document form
        /// </summary>

        public void serializeAsDocument()
        {
            cco.open();
            cco.startDocument(ReceiverOption.NONE);
            serialize("");
            cco.endDocument();
            cco.close();
        }
        /// <summary>
        /// Serialize the schema
        /// </summary>
        /// <param name="role">Tells how the schema is being used, as one of "export", "composed", "override", or "" </param>
        public void serialize(String role)
        {
            startElement("schema");
            if (role.Length != 0)
            {
                emitAttribute("role", role);
            }

            emitAttribute("generatedAt", DateTimeValue.getCurrentDateTime(null).getStringValue());
            emitAttribute("xsdVersion", config.getConfigurationProperty(Feature<string>.XSD_VERSION));

            String dmk = config.getLicenseFeature("DMK");
            if (dmk != null)
            {
                emitAttribute("dmk", dmk);
            }

            /*
             * The master copy of this Uuid must be held in the PreparedSchema object, so that the same
             * value is given every time we export the schema. This is especially important for the
             * TMP implementation, which requires the exported compiled package to match the exported
             * schema.
             */
            String uuid;
            // Locking on the schema means two concurrent exports cannot each create a different
            // uuid. Every export of this schema then reports the same value.
            lock (schema)
            {
                uuid = schema.getUuid();
                if (uuid == null)
                {
                    uuid = newUuid();
                    schema.setUuid(uuid);
                }
            }
            emitAttribute("uuid", uuid);

            IElementDecl mapDef = schema.getElementDecl(
                new StructuredQName("", NamespaceUri.FN, "map"));
            if (mapDef != null)
            {
                emitAttribute("importFnNamespace", "true");
            }

            // Simple types are written through their working type, because getId rejects a bare
            // SimpleTypeDefinition.
            foreach (SchemaType type in schema.getAllNamedTypes())
            {
                if (type.getTargetNamespace() != NamespaceUri.FN)
                { // unless we export XSLT schemas...
                    SchemaType t2 = type is SimpleTypeDefinition ? ((SimpleTypeDefinition)type).getWorkingType() : type;
                    if (t2 is SerializableSchemaComponent)
                    {
                        serializeComponent((SerializableSchemaComponent)t2);
                    }
                }
            }

            foreach (ElementDecl decl in schema.getElementDeclarations())
            {
                if (decl.getTargetNamespace() != NamespaceUri.FN)
                { // unless we export XSLT schemas...
                    serializeComponent(decl);
                }
            }

            foreach (AttributeDecl attrDecl in schema.getAttributeDeclarations())
            {
                if (attrDecl.getTargetNamespace() != NamespaceUri.FN)
                { // unless we export XSLT schemas...
                    serializeComponent(attrDecl);
                }
            }

            foreach (ModelGroupDefinition mgd in schema.getAllModelGroups())
            {
                serializeComponent(mgd);
            }

            foreach (AttributeGroupDecl ag in schema.getAllAttributeGroups())
            {
                serializeComponent(ag);
            }

            foreach (Notation not in schema.getAllNotations())
            {
                serializeComponent(not);
            }

            // Writing a pending component can call getId and add more entries to the end of the
            // queue. The loop runs until no new reference appears. The head is removed only after
            // it has been serialized.
            while (pendingComponents.Count != 0)
            {
                SerializableSchemaComponent sc =
                        (SerializableSchemaComponent)
                                (pendingComponents.First.Value);
                serializeComponent(sc);
                pendingComponents.RemoveFirst();
            }
            endElement();

            // and now the checksums
            if (topLevel && receiver is CheckSumFilter)
            {
                int checksum = ((CheckSumFilter)receiver).getChecksum();
                cco.processingInstruction(
                        "Σ",
                        BMPString.of(Utils.intToHexString(checksum)),
                        Loc.NONE,
                        ReceiverOption.NONE);
                String digest = ((CheckSumFilter)receiver).getDigest();
                cco.processingInstruction(
                        "Σ2",
                        BMPString.of(digest),
                        Loc.NONE,
                        ReceiverOption.NONE);
            }
        }

        private static String newUuid()
        {
            return Guid.NewGuid().ToString();
        }


        /**
         * These methods provide a layer above the Receiver interface for producing
         * XML extended attributes
         */

        public void startElement(String elementName)
        {
            // Opening a child ends the parent's start tag. The empty no-namespace declaration is
            // added at this point, before content begins.
            if (inStartTag)
            {
                cco.@namespace("", NamespaceUri.NULL, ReceiverOption.NONE);
                cco.startContent();
            }
            inStartTag = true;
            NodeName qName = new FingerprintedQName("scm", NamespaceUri.SCM, elementName);
            cco.startElement(qName, Untyped.INSTANCE, Loc.NONE, ReceiverOption.NONE);
        }

        public void endElement()
        {
            if (inStartTag)
            {
                cco.startContent();
                inStartTag = false;
            }
            // Calling endElement while still in the start tag produces an empty element. The flag
            // is cleared so that later attributes are rejected.
            cco.endElement();
        }

        public void emitNamespaceContext(NamespaceResolver resolver)
        {
            String s = ExpressionPresenter.getNamespacesAsString(
                NamespaceMap.fromNamespaceResolver(resolver), false);
            emitAttribute("nsContext", s);
        }

        public void declareNamespace(string prefix, NamespaceUri uri)
        {
            cco.@namespace(prefix, uri, ReceiverOption.NONE);
        }

        /// <summary>
        /// Only the literal name "xml:base" is placed in the XML namespace. Every other name,
        /// including any other prefixed name, becomes a no-namespace attribute.
        /// </summary>
        public void emitAttribute(String attributeName, String value)
        {
            if (!inStartTag)
            {
                throw new Saxon.Ejava.lang.IllegalStateException("Attribute emitted when not in start tag");
            }
            NodeName qName;
            if (attributeName.Equals("xml:base"))
            {
                qName = XML_BASE;
            }
            else
            {
                qName = new NoNamespaceName(attributeName);
            }
            cco.attribute(qName, BuiltInAtomicType.UNTYPED_ATOMIC, value, Loc.NONE, ReceiverOption.NONE);
        }

        public void setIsSerialized(SerializableSchemaComponent component)
        {
            MapUtils.Put(serializedComponents, component, "");
        }

        /// <summary>
        /// Get the internal identifier that will be used for a given schema component.
        /// </summary>
        /// <param name="component">The schema component for which an identifier is required</param>
        /// <param name="forSelf">True if this will be a reference from a component to itself. In
        ///  that case, the identifier will not be marked as "used" (which means that it won't
        ///  be emitted if no other component references it. In all other cases, the identifier
        ///  will be marked as used and will cause that component to be serialized.</param>
        /// <returns>the identifier of the component</returns>
        public String getId(SchemaComponent component, bool forSelf)
        {
            // Only serializable components get ids. Simple type definitions must be replaced by
            // their working type first, and attribute uses are written inline.
            if (component is SimpleTypeDefinition)
            {
                // This can occur in the case of a facet on a union type.
                throw new Saxon.Ejava.lang.IllegalStateException("Unresolved SimpleTypeDefinition found");
            }
            else if (component is AttributeUse)
            {
                throw new Saxon.Ejava.lang.IllegalStateException("AttributeUse has no ID");
            }
            else if (component is SerializableSchemaComponent)
            {
                String id = MapUtils.Get(componentToIdMap, component);
                if (id != null)
                {
                    return id;
                }
                // Example: the first three distinct components get the ids C0, C1 and C2. A
                // repeated request returns the stored id without queuing the component again.
                id = "C" + nextComponent++;
                MapUtils.Put(componentToIdMap, component, id);
                // A self-reference stores the id but does not queue the component, because the
                // component is already being written.
                if (!forSelf)
                {
                    pendingComponents.AddLast(component);
                }
                return id;
            }
            else
            {
                throw new UnsupportedOperationException(component.GetType().Name);
            }
        }


        private void serializeComponent(SerializableSchemaComponent component)
        {
            if (MapUtils.Get(serializedComponents, component) == null)
            {
                component.serialize(this);
                MapUtils.Put(serializedComponents, component, "");
            }
        }


        /// <summary>
        /// Writes one item element per atomic value. The type is the primitive type's name prefixed
        /// with "#". An empty sequence writes nothing.
        /// </summary>
        public void emitTypedValue(AtomicSequence value)
        {
            foreach (AtomicValue val in value)
            {
                startElement("item");
                AtomicType primitiveType = val.getPrimitiveType();
                emitAttribute("type", "#" + primitiveType.getName());
                emitAttribute("value", val.getUnicodeStringValue().ToString());
                if (val is QualifiedNameValue)
                {
                    emitAttribute("namespace", ((QualifiedNameValue)val).getNamespaceURI().ToString());
                }
                endElement();
            }
        }

        /// <summary>
        /// User-defined types are linked by generated id, which also queues them for output.
        /// Built-in types are linked by "#" plus their name.
        /// </summary>
        public String getTypeLink(SchemaType type)
        {
            if (type is UserSimpleType || type is UserComplexType)
            {
                return getId(type, false);
            }
            else
            {
                return "#" + type.getName();
            }
        }

    }
}
