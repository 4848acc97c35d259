using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Impl.Helpers;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Eej.ee.validate;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.tree.util;
using Saxon.Eej.ee.schema.fsa;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Eej.config;
using SchemaSource = Saxon.Ejavax.xml.transform.Source;
using NodeName = Saxon.Hej.om.StructuredQName;
using Location = Saxon.Hej.s9api.Location;
using UnicodeString = Saxon.Hej.str.UnicodeString;
using GNodeType = Saxon.Hej.type.gnode.GNodeType;
using Path = System.String;
using ValidationFailure = Saxon.Hej.type.ValidationFailure;
using Ejava.Extensions;
using Saxon.Api;
using ErrorReporter = Saxon.Hej.lib.ErrorReporter;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A PreparedSchema is a representation of one or more schema documents that together form a schema.
    /// <para/>
    /// A typical schema consists of several Schema Documents, or possibly several Schema Components with
    /// their dependencies; so a schema may have several namespaces, and may have schema components whose
    /// names are in no namespace at all. A PreparedSchema holds components for more than one name namespace,
    /// and may include no-namespace components as well. The namespaces in question will be its
    /// targetNamespace and any other namespaces imported from the schema documents.
    /// <para/>
    /// A PreparedSchema object represents a set of schema documents that have been prepared
    /// and validated and linked together, and it can be used to perform schema validation of instance documents.
    /// <para/>
    /// A new PreparedSchema can also be created by merging the contents of several existing PreparedSchema objects.
    /// </summary>

    public class PreparedSchema : Schema, NotationSet
    {
        /// <summary>
        /// Namespace Status is unknown
        /// </summary>

        public const int NAMESPACE_UNKNOWN = 1;

        /// <summary>
        /// Namespace The namespace is being processed by the compiler
        /// </summary>

        public const int NAMESPACE_UNDER_CONSTRUCTION = 2;

        /// <summary>
        /// Namespace Status is known (i.e. the namespace has been loaded successfully)
        /// </summary>

        public const int NAMESPACE_KNOWN = 3;

        private readonly EnterpriseConfiguration config;
        private int xsdVersion;

        private IDictionary<NodeName, AttributeDecl> attributesByName;
        private IntHashMap<AttributeDecl> attributesByFingerprint;
        private IDictionary<NodeName, AttributeGroupDecl> attributeGroups;
        private IDictionary<NodeName, ModelGroupDefinition> groups;

        private IDictionary<StructuredQName, SchemaType> typesByName;
        private IDictionary<StructuredQName, SchemaType> anonymousTypesByName;

        private IDictionary<StructuredQName, ElementDecl> elementsByName;
        private IntHashMap<ElementDecl> elementsByFingerprint;
        private readonly Saxon.Ejava.util.IdentityHashMap<ElementDecl, ISet<ElementDecl>> substitutionGroups = new Saxon.Ejava.util.IdentityHashMap<ElementDecl, ISet<ElementDecl>>();

        private readonly Saxon.Ejava.util.IdentityHashMap<UserComplexType, CompiledComplexType> compiledComplexTypes = new Saxon.Ejava.util.IdentityHashMap<UserComplexType, CompiledComplexType>();
        private readonly Saxon.Ejava.util.IdentityHashMap<UserDefinedType, ISet<UserComplexType>> typeExtensions = new Saxon.Ejava.util.IdentityHashMap<UserDefinedType, ISet<UserComplexType>>();
        private IDictionary<StructuredQName, IdentityConstraint> identityConstraints;
        private IDictionary<StructuredQName, Notation> notations;

        private readonly NamePool namePool;

        private IDictionary<NamespaceUri, IList<String>> targetNamespaces = new Dictionary<NamespaceUri, IList<String>>();
        private readonly ISet<String> schemaLocations = new HashSet<String>();

        private readonly Dictionary<NamespaceUri, int> namespaceStatus = new Dictionary<NamespaceUri, int>();
        private List<UserSchemaComponent> components;

        private IntHashMap<ISet<UserComplexType>> extensionsOfBuiltInTypes;

        /*@Nullable */
        private String uuid = null;
        private int localLicenseId = -1;

        /// <summary>
        /// Create a PreparedSchema (initially empty)
        /// </summary>
        /// <param name="config">The Saxon configuration</param>
        public PreparedSchema(EnterpriseConfiguration config)
        {
            namePool = config.getNamePool();
            this.config = config;
            xsdVersion = config.getXsdVersion();

            attributesByName = new Dictionary<NodeName, AttributeDecl>(10);
            attributesByFingerprint = new IntHashMap<AttributeDecl>(10);
            attributeGroups = new Dictionary<NodeName, AttributeGroupDecl>(20);
            groups = new Dictionary<NodeName, ModelGroupDefinition>(20);
            typesByName = new Dictionary<StructuredQName, SchemaType>(100);
            elementsByName = new Dictionary<StructuredQName, ElementDecl>(100);
            elementsByFingerprint = new IntHashMap<ElementDecl>(100);
            anonymousTypesByName = new Dictionary<StructuredQName, SchemaType>(100);
            @params = new Dictionary<StructuredQName, GlobalParam>(10);
        }

        /// <summary>
        /// Get the Saxon Configuration object
        /// </summary>
        /// <returns>the Configuration</returns>

        public Configuration getConfiguration()
        {
            return config;
        }

        /// <summary>
        /// Set the XSD version to be used. Default is set by the configuration (normally 1.0)
        /// </summary>
        /// <param name="version">integer whose value must be 10 or 11 </param>

        public void setXsdVersion(int version)
        {
            // Only 10 and 11 are accepted, meaning XSD 1.0 and 1.1. Any other value is rejected
            // and the current version is kept.
            if (version != 10 && version != 11)
            {
                throw new Saxon.Ejava.lang.IllegalArgumentException();
            }
            xsdVersion = version;
        }

        /// <summary>
        /// Get the XSD version by which this schema document was constructed
        /// </summary>
        /// <returns>the XSD version, as an integer value 10 or 11</returns>

        public int getXsdVersion()
        {
            return xsdVersion;
        }

        /// <summary>
        /// Set the license id associated with compilation of this schema
        /// </summary>
        /// <param name="id">the integer license id, as returned by EnterpriseConfiguration.registerLicenseId(id)</param>

        public void setLocalLicenseId(int id)
        {
            localLicenseId = id;
        }

        /// <summary>
        /// Get the license id associated with compilation of this schema
        /// </summary>
        /// <returns> the integer license id, as returned by EnterpriseConfiguration.registerLicenseId(id)</returns>

        public int getLocalLicenseId()
        {
            return localLicenseId;
        }

        /// <summary>
        /// Set a string representing the identity of this schema.
        /// </summary>
        /// <remarks>
        /// When two schemas have the same identity, Saxon assumes that the two schemas are
        /// effectively identical; in particular, assumes that a full schema comparison is unnecessary
        /// when merging the schemas.
        /// </remarks>
        /// <param name="uuid">A string that essentially identifies the schema</param>

        public void setUuid(String uuid)
        {
            this.uuid = uuid;
        }

        /// <summary>
        /// Get a string representing the identity of this schema.
        /// <para/>
        /// When two schemas have the same identity, Saxon assumes that the two schemas are
        /// effectively identical; in particular, assumes that a full schema comparison is unnecessary
        /// when merging the schemas.
        /// </summary>
        /// <returns> A string that essentially identifies the schema</returns>

        public String getUuid()
        {
            return uuid;
        }

        /// <summary>
        /// Add an object to the list of components to be fixed up. This is an arbitrary list of things
        /// that need to have fixup methods called at an appropriate point during schema processing.
        /// The list is cleared once the fixup has been completed
        /// </summary>
        /// <param name="obj"> the item to be added to the list</param>

        public void addComponent(UserSchemaComponent obj)
        {
            if (components == null)
            {
                components = new List<UserSchemaComponent>(20);
            }
            components.Add(obj);
        }

        private void fixupComponentReferences(SchemaCompiler compiler)
        {
            int errors = 0;
            // A schema that never queued any component has no list, and fixup does nothing.
            if (components != null)
            {
                foreach (UserSchemaComponent c in components)
                {
                    try
                    {
                        // A reference that cannot be resolved is an error only when dangling
                        // references are disallowed. All failures are reported before one
                        // exception is thrown.
                        if (!c.fixup(compiler) && !compiler.isAllowDanglingReferences())
                        {
                            errors++;
                            compiler.getErrorReporter().report(new XmlProcessingException(new SchemaException("Unresolved reference from " + c)));
                        }
                    }
                    catch (SchemaException e)
                    {
                        errors++;
                        compiler.getErrorReporter().report(new XmlProcessingException(e));
                    }
                }
                if (errors > 0)
                {
                    throw new SchemaException("Errors were found in the schema");
                }
            }
        }


        ////////////////////////////////////////////////////////////
        // Access to the tree of schema components               ///
        ////////////////////////////////////////////////////////////

        /// <summary>
        /// Make a schema-element test to test against a schema element type
        /// </summary>
        /// <param name="fp">the fingerprint of the name of the required element declaration</param>
        /// <returns>the SchemaElementType</returns>
        /// <exception cref="SchemaException">if no element of this name is declared in the schema</exception>

        public GNodeType makeSchemaElementTest(int fp)
        {
            // The lookup uses the fingerprint index, so the name must already have been added
            // through addElementDecl.
            ElementDecl decl = (ElementDecl)getElementDecl(fp);
            if (decl == null)
            {
                throw new SchemaException("No element declaration found for the required element name");
            }
            return new SchemaElementType(this, decl);
        }


        /// <summary>
        /// Get the test for an attribute of a given name
        /// </summary>
        /// <param name="fp">the fingerprint of the attribute</param>
        /// <returns>the SchemaAttributeType object</returns>
        /// <exception cref="SchemaException">if no attribute of this name is declared in the schema</exception>

        public GNodeType makeSchemaAttributeTest(int fp)
        {
            AttributeDecl decl = (AttributeDecl)getAttributeDecl(fp);
            if (decl == null)
            {
                throw new SchemaException("No attribute declaration found for the required attribute name");
            }
            return new SchemaAttributeType(this, decl);
        }

        /*@Nullable */ 
        public IAttributeDecl getAttributeDecl(NodeName name)
        {
            return MapUtils.Get(attributesByName, name);
        }

        /*@Nullable */ 
        public IAttributeDecl getAttributeDecl(int fingerprint)
        {
            return attributesByFingerprint.get(fingerprint);
        }

        public IEnumerable<AttributeDecl> getAttributeDeclarations()
        {
            return attributesByName.Values;
        }

        // Used by the processor to add an attribute declaration to the schema. This must
        // be an AttributeDeclaration object, not a forwards reference; so references
        // to a global attribute declaration must be resolved while building the schema.

        public void addAttributeDecl(AttributeDecl attribute)
        {
            // Put returns the previous value. The fingerprint index is updated and the declaration
            // is queued for fixup only when a different object is stored. Adding the same instance
            // twice therefore changes nothing.
            if (attributesByName.Put(attribute.getComponentName(), attribute) != attribute)
            {
                attributesByFingerprint.put(attribute.getFingerprint(), attribute);
                addComponent(attribute);
            }
        }

        // Determine if an attribute group with a given name has been defined

        /*@Nullable */
        public AttributeGroupDecl getAttributeGroup(NodeName name)
        {
            return MapUtils.Get(attributeGroups, name);
        }

        public IEnumerable<AttributeGroupDecl> getAllAttributeGroups()
        {
            return attributeGroups.Values;
        }

        // Add an AttributeGroup to the schema

        public void addAttributeGroup(AttributeGroupDecl attributeGroup)
        {
            AttributeGroupDecl old = MapUtils.Get(attributeGroups, attributeGroup.getAttributeGroupName());
            // An attribute group replaces an existing one of the same name when its redefinition
            // level is equal or higher. A lower-level definition arriving later is ignored.
            if (old == null || old.getRedefinitionLevel() <= attributeGroup.getRedefinitionLevel())
            {
                attributeGroups.Put(attributeGroup.getAttributeGroupName(), attributeGroup);
                // The fixup queue is skipped when the identical object is re-added, so it is not
                // fixed up twice.
                if (old != attributeGroup)
                {
                    addComponent(attributeGroup);
                }
            }
        }

        // Ask whether a group with a given name has been defined

        /*@Nullable */
        public ModelGroupDefinition getGroup(NodeName name)
        {
            return MapUtils.Get(groups, name);
        }

        public IEnumerable<ModelGroupDefinition> getAllModelGroups()
        {
            return groups.Values;
        }

        // Add a model group to the schema

        public void addGroup(ModelGroupDefinition group)
        {
            ModelGroupDefinition old = MapUtils.Get(groups, group.getModelGroupName());
            // This follows the same rule as attribute groups: equal or higher redefinition level
            // wins, and a lower level is ignored.
            if (old == null || old.getRedefinitionLevel() <= group.getRedefinitionLevel())
            {
                groups.Put(group.getModelGroupName(), group);
                if (old != group)
                {
                    addComponent(group);
                }
            }
        }


        // Get a named schema type

        /*@Nullable */
        public SchemaType getSchemaType(NodeName name)
        {
            // Names in the XSD namespace are looked up among the built-in types first. The
            // typesByName lookup below is reached only for a local name that is not built in.
            if (name.hasURI(NamespaceUri.SCHEMA))
            {
                // the schema namespace is not defined in the schema document
                SchemaType builtIn = BuiltInType.getSchemaTypeByLocalName(name.getLocalPart());
                if (builtIn != null)
                {
                    return builtIn;
                }
            }
            return MapUtils.Get(typesByName, name);
        }

        /*@Nullable */
        public SimpleType getSimpleType(NodeName name)
        {
            SchemaType type = getSchemaType(name);
            if (type is SimpleType)
            {
                return (SimpleType)type;
            }
            else
            {
                return null;
            }

        }

        public CompiledComplexType getCompiledComplexType(UserComplexType type)
        {
            return MapUtils.Get(compiledComplexTypes, type);
        }

        public IEnumerable<CompiledComplexType> getCompiledComplexTypes()
        {
            return compiledComplexTypes.Values;
        }
        
        public IEnumerable<SchemaType> getAllNamedTypes()
        {
            return typesByName.Values;
        }

        public IEnumerable<SchemaType> getAllAnonymousTypes()
        {
            return anonymousTypesByName.Values;
        }

        // Add a schema type to the Schema

        public void addType(SchemaType type)
        {
            SchemaType old = MapUtils.Get(typesByName, type.getStructuredQName());
            // Unlike groups, a type replaces an existing entry only when its redefinition level is
            // strictly higher. At an equal level the first type registered stays.
            if (old == null || old.getRedefinitionLevel() < type.getRedefinitionLevel())
            {
                typesByName.Put(type.getStructuredQName(), type);
                // Built-in types are not UserSchemaComponents, so they never enter the fixup list.
                if (old != type && type is UserSchemaComponent)
                {
                    addComponent((UserSchemaComponent)type);
                }
            }
        }

        // Add an anonymous schema type to the Schema. This is done purely so that it's available for optimization.

        public void addAnonymousType(SchemaType type)
        {
            // Anonymous types are stored unconditionally, and a later type with the same generated
            // name simply overwrites the earlier one. They are never queued for fixup.
            anonymousTypesByName.Put(type.getStructuredQName(), type);
        }

        // Get a type by URI-qualified name

        /*@Nullable */
        public SchemaType getType(StructuredQName name)
        {
            // Named types are searched before anonymous ones, so a named type hides an anonymous
            // type with the same name.
            SchemaType type = getSchemaType(name);
            if (type == null)
            {
                type = MapUtils.Get(anonymousTypesByName, name);
            }
            return type;
        }

        /// <summary>
        /// Return the set of types that "extend" a given type
        /// </summary>
        /// <remarks>
        /// For a UserDefinedSchemaType this means all the types that explicitly
        /// declare one type as the base type; for a built-in type, it means all the
        /// user-defined types whose base type is the built-in type as declared in the
        /// schema.
        /// </remarks>
        /// <param name="type">the schema type</param>
        /// <returns>the set of types that extend the specified type
        /// </returns>

        public ISet<UserComplexType> getExtensionsOfType(SchemaType type)
        {
            if (type is UserDefinedType)
            {
                ISet<UserComplexType> set = MapUtils.Get(typeExtensions, (UserDefinedType)type);
                if (set == null)
                {
                    // An empty result for an unknown base type is a new set that is not retained,
                    // so changes to it are lost.
                    return new HashSet<UserComplexType>();
                }
                return set;
            }
            else
            {
                // Non-user types are looked up by fingerprint among the built-in extensions.
                return getExtensionsOfBuiltInType(type.getFingerprint());
            }
        }

        public void registerExtensionOfBuiltInType(int fp, UserComplexType @extension)
        {
            if (extensionsOfBuiltInTypes == null)
            {
                extensionsOfBuiltInTypes = new IntHashMap<ISet<UserComplexType>>(20);
            }
            ISet<UserComplexType> extensions = extensionsOfBuiltInTypes.get(fp);
            if (extensions == null)
            {
                extensions = new HashSet<UserComplexType>(4);
                extensionsOfBuiltInTypes.put(fp, extensions);
            }
            extensions.Add(@extension);
        }

        public void registerExtensionOfUserDefinedType(UserDefinedType baseType, UserComplexType @extension)
        {
            // Sets are created lazily per base type, and the base type is keyed by object
            // identity.
            MapUtils.ComputeIfAbsent(typeExtensions, baseType, _ => new HashSet<UserComplexType>(4)).Add(@extension);
        }


        public ISet<UserComplexType> getExtensionsOfBuiltInType(int fp)
        {
            if (extensionsOfBuiltInTypes == null)
            {
                return new HashSet<UserComplexType>();
            }
            ISet<UserComplexType> extensions = extensionsOfBuiltInTypes.get(fp);
            if (extensions == null)
            {
                return new HashSet<UserComplexType>();
            }
            return extensions;
        }

        public void addElementDecl(ElementDecl elementDecl)
        {
            ElementDecl old = MapUtils.Get(elementsByName, elementDecl.getComponentName());
            // An element declaration replaces an existing one only at a strictly higher
            // redefinition level. When it does, both the name index and the fingerprint index are
            // updated together, so they stay in step.
            if (old == null || old.getRedefinitionLevel() < elementDecl.getRedefinitionLevel())
            {
                elementsByName.Put(elementDecl.getComponentName(), elementDecl);
                elementsByFingerprint.put(elementDecl.getFingerprint(), elementDecl);
                if (old != elementDecl)
                {
                    addComponent(elementDecl);
                }
            }
        }

        /*@Nullable */
        public Saxon.Hej.type.IElementDecl getElementDecl(NodeName name)
        {
            return (Saxon.Hej.type.IElementDecl)MapUtils.Get(elementsByName, name);
        }

        /*@Nullable */
        public Saxon.Hej.type.IElementDecl getElementDecl(int fingerprint)
        {
            return elementsByFingerprint.get(fingerprint);
        }


        /// <summary>
        /// Get a set containing all the element declarations that are members of the substitution group
        /// defined by a given element declaration.
        /// </summary>
        /// <param name="owner">the element declaration whose membership is needed</param>
        /// <returns> the set of members of the substitution group whose head is the requested element
        /// declaration. It might or might not contain the element
        /// declaration that is the head of the group.</returns>

        public ISet<ElementDecl> getSubstitutionGroupMembers(ElementDecl owner)
        {
            // The substitution group map is guarded by this instance's lock, so reads and updates
            // from several threads see a consistent map.
            lock (this)
            {
                ISet<ElementDecl> group = MapUtils.Get(substitutionGroups, owner);
                if (group == null)
                {
                    // A missing group yields a new empty set that is not stored. Adding to it does
                    // not register members; use addSubstitutionGroupMember for that.
                    return new HashSet<ElementDecl>();
                }
                return group;
            }
        }

        /// <summary>
        /// Add an element declaration to the substitution group of which it is a member
        /// </summary>
        /// <param name="owner">the head of the substitution group</param>
        /// <param name="member">the member of the substitution group</param>

        public void addSubstitutionGroupMember(ElementDecl owner, ElementDecl member)
        {
            lock (this)
            {
                ISet<ElementDecl> group = MapUtils.Get(substitutionGroups, owner);
                if (group == null)
                {
                    group = new HashSet<ElementDecl>();
                    substitutionGroups.Put(owner, group);
                }
                group.Add(member);
            }
        }

        /// <summary>
        /// Define the complete set of elements in the substitution group headed by a given element declaration
        /// </summary>
        /// <param name="owner">the head of the substitution group</param>
        /// <param name="members">the members of the substitution group</param>

        public void setSubstitutionGroupMembers(ElementDecl owner, ISet<ElementDecl> members)
        {
            lock (this)
            {
                // The supplied set replaces any existing membership entirely and is stored as
                // given, not copied.
                substitutionGroups.Put(owner, members);
            }
        }


        public IEnumerable<ElementDecl> getElementDeclarations()
        {
            return elementsByName.Values;
        }

        public void addNotation(Notation notation)
        {
            if(notations == null) {
                notations = new Dictionary<StructuredQName, Notation>(20);
            }
            if(notations.Put(notation.getNotationName(), notation) != notation) {
                addComponent(notation);
            }
        }

        /*@Nullable */
        public Notation getNotation(StructuredQName notationName)
        {
            if(notations == null){
                return null;
            }
            return MapUtils.Get(notations, notationName);
        }

        public IEnumerable<Notation> getAllNotations()
        {
            if (notations == null)
            {
                return new List<Notation>();
            }
            return notations.Values;
        }

        public void addIdentityConstraint(IdentityConstraint constraint)
        {
            if(identityConstraints == null) {
                identityConstraints = new Dictionary<StructuredQName, IdentityConstraint>(20);
            }
            if (identityConstraints.Put(constraint.getConstraintName(), constraint) != constraint)
            {
                addComponent(constraint);
            }
        }

        /*@Nullable */ 
        public IdentityConstraint getIdentityConstraint(StructuredQName name)
        {
            if (identityConstraints == null)
            {
                return null;
            }
            return MapUtils.Get(identityConstraints, name);
        }

        public IEnumerable<IdentityConstraint> getIdentityConstraints()
        {
            if (identityConstraints == null)
            {
                return new List<IdentityConstraint>();
            }
            return identityConstraints.Values;
        }

        /// <summary>
        /// Get a list of all the namespaces for which this PreparedSchema has
        /// declarations, including the <c>xs</c>-namespace and the empty namespace
        /// if they are included.
        /// </summary>
        /// <returns> the set of namespaces used as targetNamespace of the
        /// stylesheets or schemas comprising the PreparedSchema.
        /// </returns>
        
        public IEnumerable<NamespaceUri> getTargetNamespaces()
        {
            return MapUtils.KeySet(targetNamespaces);
        }

        /// <summary>
        /// Determine whether a given namespace is defined in a schema held within a PreparedSchema
        /// </summary>
        /// <param name="target">the target namespace</param>
        /// <returns> true if the schema includes a schema with a target namespace of target.</returns>
        public bool includesTargetNamespace(NamespaceUri target)
        {
            return targetNamespaces.ContainsKey(target);
        }

        /// <summary>
        /// This method is intended for internal use.
        /// </summary>
        /// <returns>a map where the keys are the names of all schema target namespaces known to 
        /// this PreparedSchema object; the value for each namespace is a list of schema locations.</returns>
        
        public virtual IDictionary<NamespaceUri, IList<String>> getTargetNamespaceMap()
        {
            return targetNamespaces;
        }

        /// <summary>
        /// This method is intended for internal use only.
        /// </summary>
        /// <param name="targetNamespace">the targetNamespace of the schema document. Use null for a no-namespace schema.</param>
        /// <param name="location">direct or indirect location. Use null to indicate the entry point to a schema defined in code.</param>

        public void addSchemaDocument(NamespaceUri targetNamespace, String location)
        {
            // The first location for a namespace creates its list. Every location is also recorded
            // in the flat location set, which is used for exact-match inclusion checks.
            IList<String> list = MapUtils.Get(targetNamespaces, targetNamespace);
            if (list == null)
            {
                list = new List<String>();
                list.Add(location);
                targetNamespaces.Put(targetNamespace, list);
            }
            else
            {
                list.Add(location);
            }
            schemaLocations.Add(location);
        }


        /// <summary>
        /// This method is intended for internal use.
        /// </summary>
        /// <param name="location">the location of the schema document in question.</param>

        public void addSchemaDocument(String location)
        {
            // This records only the location, with no namespace entry, so includesTargetNamespace
            // is unaffected.
            schemaLocations.Add(location);
        }


        /// <summary>
        /// This method is intended for internal use only.
        /// </summary>
        /// <param name="location">the location of the schema document. In order to match, the location must
        /// be exactly equal, for example including a file:// prefix.
        /// </param>
        /// <returns> true if this schema includes a schema document with the given location</returns>

        public bool includesSchemaLocation(String location)
        {
            return schemaLocations.Contains(location);
        }

        /// <summary>
        /// Get the NamePool used for formulating all the identifiers in this schema component
        /// model
        /// </summary>
        /// <returns> the associated NamePool</returns>

        public NamePool getNamePool()
        {
            return namePool;
        }


        ////////////////////////////////////////////////////////////
        // Access to global variables (xsl:saxon-param)          ///
        ////////////////////////////////////////////////////////////

        private Dictionary<StructuredQName, GlobalParam> @params;

        /// <summary>
        /// Define a global parameter
        /// </summary>
        /// <param name="param">the defining object</param>
        /// <exception cref="SchemaException">if a parameter with this name is already defined with a different declaration</exception>

        public void addGlobalParam(GlobalParam param)
        {
            // Re-adding the same parameter object is allowed. A different object under the same
            // name is rejected, but it has already replaced the earlier entry in the map at that
            // point.
            GlobalParam existing = MapUtils.Put(@params, param.getVariableQName(), param);
            if (existing != null && existing != param)
            {
                throw new SchemaException("Duplicate declaration of parameter " + param.getVariableQName().getEQName());
            }
        }

        /// <summary>
        /// Get the prepared global variable with a given name
        /// </summary>
        /// <param name="name">the name of the global variable</param>
        /// <returns> the global variable if found, or null if not</returns>

        public GlobalParam getGlobalParam(StructuredQName name)
        {
            return MapUtils.Get(@params, name);
        }

        /// <summary>
        /// Get all the prepared global variables
        /// </summary>
        /// <returns>a collection of all the global variables, in unpredictable
        /// sequence
        /// </returns>

        public ICollection<GlobalParam> getGlobalParams()
        {
            return @params.Values;
        }


        ///////////////////////////////////////////////////////////
        // Merging of schemas                                   ///
        ///////////////////////////////////////////////////////////

        /// <summary>
        /// Merge the contents of this schema into another schema. 
        /// </summary>
        /// <param name="destination">the schema that is to receive the contributions of this schema</param>
        /// <param name="compiler">a reference to the compiler, used to report conflicts.</param>
        public void copyTo(PreparedSchema destination, SchemaCompiler compiler)
        {
            // The consistency check runs to completion and throws before anything is copied. A
            // conflicting merge therefore leaves the destination unchanged.
            ISet<object> duplicates = checkConsistency(destination, compiler);
            // Duplicates found by the check are passed along, but copying still calls the add
            // methods for every component. Those add methods decide, by identity and redefinition
            // level, what actually replaces an existing entry.
            copyWithoutChecking(destination, duplicates);
        }


        // Add to an existing map of target namespaces/schema locations a copy of another such map

        private void addTargetNamespaces(IDictionary<NamespaceUri, IList<String>> map)
        {
            // An empty map is replaced by a copy of the supplied map. Otherwise namespaces are
            // merged and locations appended, skipping any location already present.
            if (targetNamespaces.Count == 0)
            {
                // copy-on-demand - common case
                targetNamespaces = new Dictionary<NamespaceUri, IList<String>>(map);
            }
            else
            {
                // for each namespace 
                foreach (KeyValuePair<NamespaceUri, IList<String>> ns in map)
                {
                    if (targetNamespaces.ContainsKey(ns.Key))
                    {
                        // if this namespace has entries already, merge each entry
                        IList<String> ourLocations = MapUtils.Get(targetNamespaces, ns.Key);
                        foreach (String loc in ns.Value)
                        {
                            if (!ourLocations.Contains(loc))
                            {
                                ourLocations.Add(loc);
                            }
                        }
                    }
                    else
                    {
                        // otherwise, create it
                        targetNamespaces.Put(ns.Key, ns.Value);
                    }
                }
            }
        }


        /// <summary>
        /// Register a namespace as a built-in namespace - one where all the declarations are supplied internally.
        /// This is called while setting up the SchemaCompiler for W3C-defined schemas such as the XSD schema.
        /// </summary>
        /// <remarks>
        /// This call creates an entry in the map of target namespaces to schema locations, but associates
        /// no actual schema document with this namespace.
        /// </remarks>
        /// <param name="namespace">the built-in namespace</param>

        public void addBuiltInNamespace(NamespaceUri @namespace)
        {
            IList<String> locations = new List<String>(); // empty list of locations
            // Any locations already recorded for this namespace are replaced by an empty list.
            targetNamespaces.Put(@namespace, locations);
        }

        private void copyWithoutChecking(PreparedSchema destination, ISet<Object> duplicates)
        {
            destination.addTargetNamespaces(getTargetNamespaceMap());

            foreach (StructuredQName name in MapUtils.KeySet(typesByName))
            {
                SchemaType s = MapUtils.Get(typesByName, name);
                destination.addType(s);
            }

            foreach (SchemaType s in anonymousTypesByName.Values)
            {
                destination.addAnonymousType(s);
            }

            foreach (ElementDecl decl in elementsByName.Values)
            {
                // When the destination already has an element with this fingerprint, that
                // declaration is kept. This schema's substitution group members are then added to
                // the existing head, so membership merges instead of being replaced.
                ElementDecl existing = (ElementDecl)destination.getElementDecl(decl.getFingerprint());
                if (existing == null)
                {
                    destination.addElementDecl(decl);
                    existing = decl;
                }
                foreach (ElementDecl member in getSubstitutionGroupMembers(decl))
                {
                    destination.addSubstitutionGroupMember(existing, member);
                }
            }

            foreach (AttributeDecl decl in attributesByName.Values)
            {
                destination.addAttributeDecl(decl);
            }

            foreach (ModelGroupDefinition group in groups.Values)
            {
                destination.addGroup(group);
            }

            foreach (AttributeGroupDecl attGroup in attributeGroups.Values)
            {
                destination.addAttributeGroup(attGroup);
            }

            if (notations != null)
            {
                foreach (Notation notation in notations.Values)
                {
                    destination.addNotation(notation);
                }
            }
            if (identityConstraints != null)
            {
                foreach (IdentityConstraint constraint in identityConstraints.Values)
                {
                    destination.addIdentityConstraint(constraint);
                }
            }
            // don't add the same component twice: the same component can be found more than once, by more than
            // one route
            ISet<UserSchemaComponent> added = new HashSet<UserSchemaComponent>();
            if (destination.components != null)
            {
                SetUtils.AddAll(added, destination.components);
            }
            if (components != null)
            {
                foreach (UserSchemaComponent c in components)
                {
                    if (!added.Contains(c))
                    {
                        destination.addComponent(c);
                    }
                }
            }
            if (extensionsOfBuiltInTypes != null)
            {
                IntIterator iter = extensionsOfBuiltInTypes.keyIterator();
                while (iter.hasNext())
                {
                    int key = iter.next();
                    foreach (UserComplexType ext in getExtensionsOfBuiltInType(key))
                    {
                        destination.registerExtensionOfBuiltInType(key, ext);
                    }
                }
            }
            // Extensions of user-defined types are keyed by object identity. The destination
            // records them against the same base type objects as this schema.
            foreach(KeyValuePair<UserDefinedType, ISet<UserComplexType>> entry in typeExtensions)
            {
                foreach(UserComplexType value in entry.Value)
                {
                    destination.registerExtensionOfUserDefinedType(entry.Key, value);
                }
            }
            foreach (GlobalParam param in @params.Values)
            {
                try
                {
                    destination.addGlobalParam(param);
                }
                catch (SchemaException err)
                {
                    // checkConsistency has already rejected any parameter whose name exists in the
                    // destination. A duplicate at this point is therefore treated as an internal
                    // state error rather than a schema error.
                    throw new Saxon.Ejava.lang.IllegalStateException((Saxon.Ejava.lang.Throwable)err);
                }
            }
        }

        private ISet<Object> checkConsistency(PreparedSchema destination, SchemaCompiler compiler)
        {
            bool conflict = false;

            /*@NotNull*/
            ISet<Object> duplicates = new HashSet<Object>();

            foreach (StructuredQName key in MapUtils.KeySet(typesByName))
            {
                SchemaType s = MapUtils.Get(typesByName, key);
                SchemaType old = destination.getSchemaType(key);
                // Same-named types conflict only at the same redefinition level. A type at another
                // level is a redefinition and is left for addType to resolve.
                if (old != null && old != s && s.getRedefinitionLevel() == old.getRedefinitionLevel())
                {
                    // Structurally identical types are recorded as duplicates rather than errors.
                    // This allows the same schema document to be loaded through two routes.
                    if (s.isSameType(old))
                    {
                        duplicates.Add(s);
                    }
                    else
                    {
                        string loc = "";
                        if (old is SourceLocator) {
                            loc = existingLocation((SourceLocator)old);
                        }
                        compiler.error("Duplicate type " + Err.wrap(s.getDisplayName()) + loc,
                            s is Location ? (Location)s : null);
                        conflict = true;
                    }

                }
            }

            foreach (UserDefinedType s in anonymousTypesByName.Values)
            {
                // Anonymous types are checked against the destination's named types only, through
                // getSchemaType. Any redefinition level is ignored here.
                SchemaType old = destination.getSchemaType(s.getTypeName());
                if (old != null && old != s)
                {
                    if (s.isSameType(old))
                    {
                        duplicates.Add(s);
                    }
                    else
                    {
                        string loc = "";
                        if (old is SourceLocator)
                        {
                            loc = existingLocation((SourceLocator)old);
                        }
                        compiler.error("Duplicate type " + Err.wrap(s.getName()) + loc, s);
                        conflict = true;
                    }
                }
            }

            foreach (ElementDecl decl in elementsByName.Values)
            {
                ElementDecl old = (ElementDecl)destination.getElementDecl(decl.getComponentName());
                if (old != null && old != decl)
                {
                    if (decl.isSameDeclaration(old))
                    {
                        duplicates.Add(decl);
                    }
                    else
                    {
                        string loc = existingLocation(old);
                        compiler.error("Duplicate element declaration " + Err.wrap(decl.getDisplayName(), Err.ELEMENT) + loc, decl);
                        conflict = true;
                    }
                }
            }

            foreach (AttributeDecl attr in attributesByName.Values)
            {
                AttributeDecl old = (AttributeDecl)destination.getAttributeDecl(attr.getComponentName());
                if (old != null && old != attr)
                {
                    if (old.isSameDeclaration(attr))
                    {
                        duplicates.Add(attr);
                    }
                    else
                    {
                        string loc = existingLocation(old);
                        compiler.error("Duplicate attribute declaration " +
                            Err.wrap(attr.getDisplayName()) + loc, attr);

                        conflict = true;
                    }
                }
            }

            foreach (ModelGroupDefinition gd in groups.Values)
            {
                ModelGroupDefinition old = destination.getGroup(gd.getModelGroupName());
                if (old != null && old != gd && old.getRedefinitionLevel() == gd.getRedefinitionLevel())
                {
                    if (old.isSameGroup(gd))
                    {
                        duplicates.Add(gd);
                    }
                    else
                    {
                        string loc = existingLocation(old);
                        compiler.error("Duplicate group declaration " +
                            Err.wrap(gd.getName()) + loc, gd);

                        conflict = true;
                    }
                }
            }

            foreach (AttributeGroupDecl ag in attributeGroups.Values)
            {
                AttributeGroupDecl old = destination.getAttributeGroup(ag.getAttributeGroupName());
                if (old != null && old != ag && old.getRedefinitionLevel() == ag.getRedefinitionLevel())
                {
                    if (old.isSameDeclaration(ag))
                    {
                        duplicates.Add(ag);
                    }
                    else
                    {
                        string loc = existingLocation(old);
                        compiler.error("Duplicate attribute group declaration " +
                            Err.wrap(ag.getDisplayName()) + loc, ag);

                        conflict = true;
                    }
                }
            }

            if (notations != null)
            {
                foreach (Notation notation in notations.Values)
                {
                    Notation old = destination.getNotation(notation.getNotationName());
                    if (old != null && old != notation)
                    {
                        if (notation.isSameDeclaration(old))
                        {
                            duplicates.Add(notation);
                        }
                        else
                        {
                            string loc = existingLocation(old);
                            compiler.error("Duplicate notation declaration " +
                                Err.wrap(notation.getName()) + loc, notation);
                            conflict = true;
                        }
                    }
                }
            }

            if (identityConstraints != null)
            {
                foreach (IdentityConstraint constraint in identityConstraints.Values)
                {
                    IdentityConstraint old = destination.getIdentityConstraint(constraint.getConstraintName());
                    if (old != null && old != constraint)
                    {
                        if (old.isSameDeclaration(constraint))
                        {
                            duplicates.Add(constraint);
                        }
                        else
                        {
                            string loc = existingLocation(old);
                            compiler.error("Duplicate identity constraint name " +
                                    Err.wrap(constraint.getName()) + loc, constraint);
                            conflict = true;
                        }
                    }
                }
            }

            foreach (GlobalParam param in @params.Values)
            {
                // Any parameter name already present in the destination is a conflict, even if the
                // declaration is identical. No duplicate exemption applies to parameters.
                if (destination.getGlobalParam(param.getVariableQName()) != null)
                {
                    compiler.error("Duplicate saxon:param declaration " + param.getVariableQName().getEQName(), param);
                    conflict = true;
                }
            }

            // Every conflict is reported through the compiler before a single exception is raised,
            // so the user sees all of them at once.
            if (conflict)
            {
                throw new SchemaException("Conflicts found when merging two schemas");
            }

            return duplicates;
        }

        private string existingLocation(SourceLocator existing)
        {
            // A line number below 1 means the existing component carries no source position. For
            // example, it may have come from imported components rather than from a parsed
            // document.
            if (existing.getLineNumber() < 1)
            {
                return " - previously defined in imported component";
            }
            else
            {
                return " - previously defined on line " +
                    existing.getLineNumber() + " of " +
                    existing.getSystemId();
            }
        }
        

        /// <summary>
        /// Check the consistency of this schema
        /// </summary>
        /// <remarks>
        /// Check that the schema document is valid; obtain the post-schema-validation-infoset; enrich it with
        /// information on substitution groups, etc; build indexes for faster validation, and build FSMs for
        /// content validation.
        /// <para/>
        /// This method needs to be called once the schema representation has been loaded or assembled.
        /// </remarks>
        /// <param name="compiler">the SchemaCompiler to be used to hold compilation details of schema-defined
        /// global variables</param>
        /// <returns>true if the schema validates against the XSD meta-schema</returns>

        public bool validate(SchemaCompiler compiler)
        {
            compiler.setPreparedSchema(this);
            bool ok = true;
            // References must be resolved before substitution groups are fixed up and components
            // are validated. Both of those steps navigate through the resolved targets.
            fixupComponentReferences(compiler);
            foreach (ElementDecl decl in elementsByName.Values)
            {
                decl.fixupSubstitutionGroup(compiler);
            }
            if (components != null)
            {
                // In order to ensure complex types are fixed up after their base types, we
                // sort the composite types into reverse order of derivation.
                ListUtils.Sort(components, (a, b) =>
                    {
                        if (a is UserDefinedType)
                        {
                            if (b is UserDefinedType)
                            {
                                return -((UserDefinedType)a).getDepth().CompareTo(((UserDefinedType)b).getDepth());
                            }
                            else
                            {
                                return -1;
                            }
                        }
                        else if (b is UserDefinedType)
                        {
                            return +1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                );
                foreach (UserSchemaComponent comp in components)
                {
                    // ok is combined with &=, so once any component fails it stays false for the
                    // rest of the loop. After that, no later SimpleTypeDefinition gets its working
                    // type installed in typesByName.
                    ok &= comp.validate(compiler);
                    if (ok && comp is SimpleTypeDefinition) {
                        // Replace the original SimpleType with the one that was registered during
                        // validation, containing the relevant type constraint data
                        UserSimpleType type = ((SimpleTypeDefinition)comp).getWorkingType();
                        // The entry under the type name is overwritten in place. This replaces
                        // whatever addType stored earlier, without regard to redefinition level.
                        typesByName.Put(type.getTypeName(), type);
                    }
                }

            }
            foreach (SchemaType type in typesByName.Values)
            {
                if (type is UserComplexType)
                {
                    compileComplexType(compiler, (UserComplexType)type);
                }
            }

            foreach (SchemaType type in anonymousTypesByName.Values)
            {
                if (type is UserComplexType)
                {
                    compileComplexType(compiler, (UserComplexType)type);
                }
            }

            // Identity constraints are type-checked only when every component validated. A failed
            // key or keyref declaration could otherwise be checked against an inconsistent model.
            if (ok)
            {
                // If all's well, we do some tidying up, particularly type-checking the identity constraint expressions.
                // If we failed, we don't do this, because declarations e.g. key declarations might not have been validated.
                compiler.typeCheckIdentityConstraints();
            }
            // The fixup list is dropped once validation finishes, so components added afterwards
            // start a fresh list. Calling validate again does not revisit the components already
            // processed.
            components = null;
            return ok;
        }

        /// <summary>
        /// Static method to validate a <see cref="ComponentReference"/>
        /// </summary>
        /// <remarks>
        /// This validates component references to ensure that they are satisfied, and that the component
        /// referenced has not been the subject of an illegal redefine or override.
        /// </remarks>
        /// <param name="compiler">The schema compiler</param>
        /// <param name="ref">The component reference</param>
        /// <param name="fatal">True if the tests are to be applied strictly</param>
        /// <returns>the component, or null if no component could be found and strict errors have not been requested.</returns>
        /// <exception cref="SchemaException">if the component has not been declared; or if strict validation is
        /// requested and the component is an ancestor of the component in which the reference occurs (i.e. the
        /// reference is circular), or the component has been redefined or overridden (a reference to a redefined
        /// or overridden component is a way of referencing the base component, despite the fact that the original
        /// name has been given a new meaning).</exception>
        public static SchemaComponent validateReference(ComponentReference @ref, SchemaCompiler compiler, bool fatal)
        {
            // A reference already marked dangling returns null without any attempt to resolve it.
            if (@ref.isDangling())
            {
                return null;
            }
            @ref.tryToResolve(compiler, fatal);
            if (@ref.isResolved())
            {
                return @ref.getTarget();
            }
            else
            {
                // The message names the symbol space, for example type or element. A name in the
                // XSD namespace gets its own reason, because such a name can only be built in.
                string symbolSpace = SymbolSpace.getSymbolSpaceName(@ref.getSymbolSpace());
                string reason = "has not been declared";
                if (@ref.getTargetComponentName().hasURI(NamespaceUri.SCHEMA))
                {
                    reason = "is not defined in the XML Schema namespace";
                }
                string message = "The " + symbolSpace + " " +
                        Err.wrap(@ref.getTargetComponentName().getDisplayName()) +
                        " is referenced, but "+ reason;
                // The compiler decides whether this missing component is reported at all. When
                // reported, it is an error if the check is strict or dangling references are
                // disallowed, and warning SXSD1007 otherwise.
                if (compiler.reportMissingComponent(symbolSpace, @ref.getTargetComponentName()))
                {
                    if (fatal || !compiler.isAllowDanglingReferences())
                    {
                        compiler.error(message, @ref);
                    }
                    else
                    {
                        compiler.warning(message, "SXSD1007", @ref);
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Test whether this schema is logically equivalent to a given schema
        /// </summary>
        /// <param name="other">the other schema</param>
        /// <returns>
        /// true if the two schemas are identical; false if they differ but have no
        /// conflicting definitions
        /// </returns>
        /// <exception cref="SchemaException">if the two schemas have components with the same names
        /// (fingerprints) but different definitions</exception>

        public bool compareWith(PreparedSchema other)
        {
            bool identical = true;   // no significant differences found so far
            PreparedSchema s1 = this;
            PreparedSchema s2 = other;

            // Matching non-null identities short-circuit the whole comparison. Schemas with the
            // same uuid are assumed identical without inspecting any component.
            if (s1.getUuid() != null && s2.getUuid() != null && s1.getUuid().Equals(s2.getUuid()))
            {
                return true;
            }

            // Start by comparing the element declarations

            if (s1.elementsByFingerprint.size() != 0 || s2.elementsByFingerprint.size() != 0)
            {
                // Disjoint fingerprint sets mean the schemas differ without conflicting.
                // Overlapping sets with unequal membership also mean "not identical". Every shared
                // fingerprint must still have apparently equal declarations, or the comparison
                // throws.
                if (s1.elementsByFingerprint.keySet().intersects(s2.elementsByFingerprint.keySet()))
                {
                    if (!s1.elementsByFingerprint.keySet().Equals(s2.elementsByFingerprint.keySet()))
                    {
                        identical = false;
                    }
                    IntIterator ii = s1.elementsByFingerprint.keySet().intersect(s2.elementsByFingerprint.keySet()).iterator();
                    while (ii.hasNext())
                    {
                        int fp = ii.next();
                        if (!s1.elementsByFingerprint.get(fp).apparentlyEquals(s2.elementsByFingerprint.get(fp)))
                        {
                            s1.elementsByFingerprint.get(fp).apparentlyEquals(s2.elementsByFingerprint.get(fp));
                            throw new SchemaException("Two schemas have element declarations with the same name (" +
                                                      namePool.getEQName(fp) + ") but different definitions");
                        }
                    }
                }
                else
                {
                    identical = false;
                }
            }

            // check attribute declarations

            if (s1.attributesByFingerprint.size() != 0 || s2.attributesByFingerprint.size() != 0)
            {
                // This applies the same rules as for elements. Disjoint sets are a difference but
                // not a conflict, and each shared fingerprint must match or the comparison throws.
                if (s1.attributesByFingerprint.keySet().intersects(s2.attributesByFingerprint.keySet()))
                {
                    if (!s1.attributesByFingerprint.keySet().Equals(s2.attributesByFingerprint.keySet()))
                    {
                        identical = false;
                    }
                    IntIterator ii = s1.attributesByFingerprint.keySet().intersect(s2.attributesByFingerprint.keySet()).iterator();
                    while (ii.hasNext())
                    {
                        int fp = ii.next();
                        if (!s1.attributesByFingerprint.get(fp).apparentlyEquals(s2.attributesByFingerprint.get(fp)))
                        {
                            throw new SchemaException("Two schemas have attribute declarations with the same name (" +
                                                      namePool.getEQName(fp) + ") but different definitions");
                        }
                    }
                }
                else
                {
                    identical = false;
                }
            }

            // Only types present in this schema are checked against the other. A type found only
            // in the other schema does not clear the identical flag.
            foreach (KeyValuePair<StructuredQName, SchemaType> entry in s1.typesByName)
            {
                SchemaType st1 = entry.Value;
                SchemaType st2 = MapUtils.Get(s2.typesByName, entry.Key);
                if (st2 != null)
                {
                    if (!apparentlyEqual(st1, st2))
                    {
                        throw new SchemaException("Two schemas have conflicting type definitions with the same name (" +
                            entry.Key.getEQName() + ")");
                    }
                }
                else
                {
                    identical = false;
                }
            }

            // don't check the correspondence of the contents of the anonymous
            // type maps, or of the substitution group maps: since these can only be reached
            // from other components of the schema, they should get checked automatically
            return identical;
        }

        /// <summary>
        /// Static method to merge two PreparedSchema objects that were created on the same Configuration,
        /// creating a new PreparedSchema containing the combined results.
        /// </summary>
        /// <param name="ps1">the first PreparedSchema</param>
        /// <param name="ps2">the second PreparedSchema</param>
        /// <returns>the merged schema</returns>

        public static PreparedSchema merge(PreparedSchema ps1, PreparedSchema ps2)
        {
            // Fingerprints are only comparable within one NamePool, so the two schemas must share
            // a configuration.
            if (ps1.config != ps2.config)
            {
                throw new SchemaException(
                        "The two schemas to be merged must use the same EnterpriseConfiguration");
            }

            NamePool pool = ps1.config.getNamePool();
            PreparedSchema combo = new PreparedSchema(ps1.config);
            combo.attributesByName = combine(ps1.attributesByName, ps2.attributesByName, "Attribute declaration");
            combo.attributesByFingerprint = combine(ps1.attributesByFingerprint, ps2.attributesByFingerprint, pool, "Attribute declaration");
            combo.attributeGroups = combine(ps1.attributeGroups, ps2.attributeGroups, "Attribute group");
            combo.groups = combine(ps1.groups, ps2.groups, "Model group");

            combo.typesByName = combine(ps1.typesByName, ps2.typesByName, "Type");
            combo.anonymousTypesByName = combine(ps1.anonymousTypesByName, ps2.anonymousTypesByName, "Anonymous type");

            combo.elementsByName = combine(ps1.elementsByName, ps2.elementsByName, "Element declaration");
            combo.elementsByFingerprint = combine(ps1.elementsByFingerprint, ps2.elementsByFingerprint, pool, "Element declaration");

            combo.notations = combine(ps1.notations, ps2.notations, "Notation");
            combo.identityConstraints = combine(ps1.identityConstraints, ps2.identityConstraints, "Identity constraint");

            // No attempt yet to detect duplicated substitution groups


            if (ps1.components != null || ps2.components != null)
            {
                combo.components = new List<UserSchemaComponent>((ps1.components == null ? 0 : ps1.components.Count) + (ps2.components == null ? 0 : ps2.components.Count));
                if (ps1.components != null)
                {
                    ListUtils.AddAll(combo.components, ps1.components);
                }
                if (ps2.components != null)
                {
                    ListUtils.AddAll(combo.components, ps2.components);
                }
            }

            // Copy the contents of the target namespace/location maps
            combo.addTargetNamespaces(ps1.targetNamespaces);
            combo.addTargetNamespaces(ps2.targetNamespaces);

            return combo;
        }

        /*@Nullable */
        private static IDictionary<StructuredQName, T> combine<T>(IDictionary<StructuredQName, T> m1, IDictionary<StructuredQName, T> m2, String kind) where T: SchemaComponent
        {
            // A null map stands for "nothing declared", and the other map is returned as it is,
            // without copying. If both are null the result is null, which the lazily created
            // notation and identity-constraint maps accept.
            if (m1 == null)
            {
                return m2;
            }
            if (m2 == null)
            {
                return m1;
            }
            Dictionary<StructuredQName, T> combo = new Dictionary<StructuredQName, T>(m1.Count + m2.Count);
            foreach (NodeName name in MapUtils.KeySet(m1))
            {
                T comp1 = MapUtils.Get(m1, name);
                T comp2 = MapUtils.Get(m2, name);
                // Two different objects with the same name are accepted only when they identify as
                // the same source position, or the same type name, which typically means the same
                // document loaded twice. Otherwise the merge fails.
                if (comp2 != null && (object)comp2 != (object)comp1)
                {
                    String loc1 = identify(comp1);
                    String loc2 = identify(comp2);
                    if (!loc1.Equals(loc2))
                    {
                        throw new SchemaException(kind + ' ' + name.getDisplayName() +
                               " is defined in more than one schema document (" + loc1 + ", " + loc2 + ")");
                    }
                }
                combo.Put(name, comp1);
            }
            // Entries from m2 are written last, so for a shared name the second schema's component
            // is the one kept.
            foreach (NodeName name in MapUtils.KeySet(m2))
            {
                combo.Put(name, MapUtils.Get(m2, name));
            }
            return combo;
        }

        private static String identify(SchemaComponent component)
        {
            if (component is SchemaStructure)
            {
                // for XSD components
                return "line " + ((SchemaStructure)component).getLineNumber() + " of " + ((SchemaStructure)component).getSystemId();
            }
            else if (component is SchemaType)
            {
                // for simple and complex types
                return ((SchemaType)component).getEQName();
            }
            else
            {
                // in the unlikely event of a component of some other kind
                return component.GetType().Name;
            }
        }

        /*@Nullable */
        private static IntHashMap<T> combine<T>(IntHashMap<T> m1, IntHashMap<T> m2, NamePool pool, String kind) where T : SchemaStructure
        {
            if (m1 == null)
            {
                return m2;
            }
            if (m2 == null)
            {
                return m1;
            }
            IntHashMap<T> combo = new IntHashMap<T>(m1.size() + m2.size());
            IntIterator keys1 = m1.keyIterator();
            while (keys1.hasNext())
            {
                int key = keys1.next();
                T comp1 = m1.get(key);
                T comp2 = m2.get(key);
                if (comp2 != null && (object)comp2 != (object)comp1)
                {
                    String loc1 = identify(comp1);
                    String loc2 = identify(comp2);
                    if (!loc1.Equals(loc2))
                    {
                        // The name is recovered from the pool for the message because this map
                        // holds only fingerprints.
                        throw new SchemaException(kind + ' ' + pool.getEQName(key) + " is defined in more than one schema document (" + loc1 + ", " + loc2 + ")");
                    }
                }
                combo.put(key, comp1);
            }
            IntIterator keys2 = m2.keyIterator();
            while (keys2.hasNext())
            {
                int key = keys2.next();
                // As with the name-keyed maps, the second schema's entry wins for a shared
                // fingerprint.
                combo.put(key, m2.get(key));
            }
            return combo;
        }


        /// <summary>
        /// Test whether a given name with be recognized in the context of an XPath expression as the
        /// name of a notation. This is a function of the static context used to check the expression
        /// </summary>
        /// <param name="uri">URI part of the name</param>
        /// <param name="local">local part of the name</param>
        /// <returns>true if this is the name of a notation that the static context recognizes as valid</returns>

        public bool isDeclaredNotation(NamespaceUri uri, string local)
        {
            // The prefix plays no part in name equality, so an empty prefix is supplied. A schema
            // with no notations always answers false.
            return notations != null && MapUtils.Get(notations, new StructuredQName("", uri, local)) != null;
        }
        

        /// <summary>
        /// Add a schema document
        /// </summary>
        /// <param name="schemaSource">a Source object representing the document containing the schema.</param>
        /// <param name="errorReporter">an ErrorReporter to be used to report any errors in the schema document.
        /// If this is null, the error reporter registered with the compiler is used.</param>
        /// <param name="compiler">the schema compiler to be used</param>
        /// <exception cref="SchemaException">if the schema document is invalid</exception>

        public void addSchemaSource(SchemaSource schemaSource, ErrorReporter errorReporter, SchemaCompiler compiler)
        {
            lock (this)
            {
            
                try
                {
                    if (errorReporter != null)
                    {
                        compiler.setErrorReporter(errorReporter);
                    }
                    SchemaDocument schemaDocument = SchemaReader.read(schemaSource, compiler, null);
                    // A document already holding exported components is imported directly. It
                    // skips schema validation, and its namespaces are marked known by
                    // importComponents.
                    if (schemaDocument.isCompiledSchemaDocument())
                    {
                        try
                        {
                            importComponents(schemaDocument.getDocument().getRootNode().asActiveSource());
                            return;
                        }
                        catch (XPathException e)
                        {
                            throw new SchemaException(e);
                        }
                    }
                    // The new document is compiled into a separate schema first and then merged. A
                    // compile error therefore leaves this schema unchanged.
                    PreparedSchema newSchema = compiler.validate(schemaDocument);
                    addSchema(newSchema);
                    // The namespace is marked known only after the merge succeeded, so a failed
                    // load does not satisfy later imports.
                    setNamespaceStatus(schemaDocument.getTargetNamespace(), NAMESPACE_KNOWN);
                }
                catch (UncheckedXPathException e)
                {
                    // An unchecked wrapper is unwrapped so that callers always receive a
                    // SchemaException, whatever the underlying cause.
                    XPathException err = e.getXPathException();
                    if (err is SchemaException)
                    {
                        throw (SchemaException)err;
                    }
                    else
                    {
                        throw new SchemaException(err);
                    }
                }
            
            }
        }

        /// <summary>
        /// Export schema components.
        /// </summary>
        /// <remarks>
        /// Write all the schema components to the supplied Receiver, in XML format.
        /// <para/>
        /// This implementation does not preserve comments in the source documents, nor processing
        /// instructions other than the instruction used when exporting namespace declarations and namespace
        /// aliases.
        /// <para/>
        /// The order in which the components are reported is undefined and may vary between releases.
        /// <para/>
        /// This interface is intended primarily for use in conjunction with <see cref="importComponents"/>, which
        /// reads a serialized schema represented in the XML format produced by this method.
        /// </remarks>
        /// <param name="out">the destination for the schema document(s) containing the components</param>

        public void exportComponents(Receiver @out)
        {
            SchemaModelSerializer serializer = new SchemaModelSerializer(this, @out);
            serializer.serializeAsDocument();
        }

        /// <summary>
        /// Import a schema represented in the form of an XML document
        /// </summary>
        /// <param name="source">the XML document containing a representation of the
        /// schema components, in the format generated by the exportComponents() method. Note that
        /// to import schemas in source format, use the addSchemaSource() method instead.</param>
        /// <exception cref="XPathException">if the file is invalid</exception>

        public void importComponents(SchemaSource source)
        {
            try
            {
                SchemaModelLoader loader = new SchemaModelLoader(config);
                PreparedSchema pSchema = loader.load(source);
                addSchema(pSchema);

                // Mark the namespaces of the imported components as known, so that later imports or includes
                // of the same namespaces are satisfied by the imported components.
                foreach (NamespaceUri tn in pSchema.getTargetNamespaces())
                {
                    // Every namespace of the imported schema is marked known, so later imports of
                    // those namespaces are satisfied by the imported components.
                    setNamespaceStatus(tn, NAMESPACE_KNOWN);
                }

            }
            catch (SchemaException e)
            {
                // Loader errors are rethrown as XPathException, keeping the original exception as
                // the cause.
                throw new XPathException(e);
            }
        }

        public static PreparedSchema importComponentsFrom(SchemaSource source, Configuration config)
        {
            try
            {
                SchemaModelLoader loader = new SchemaModelLoader(config);
                return loader.load(source);
            }
            catch (SchemaException e)
            {
                // Only the message is kept here; the original exception is not attached.
                throw new XPathException(e.Message);
            }
        }

        /// <summary>
        /// Add a new Schema to this PreparedSchema. The effect is that the contents of the supplied schema
        /// are added to this schema. The original schema is unaffected.
        /// <para/>
        /// If a component with the same name already exists in the composite package,
        /// it is replaced in the composite package by the new component.
        /// </summary>
        /// <param name="pschema">the schema (an immutable, self-contained package). Must not be null.
        /// It is undefined whether the Schema object will reflect subsequent changes made to the composite,
        /// or vice versa.</param>
        /// <exception cref="SchemaException">if there are compile-time errors in the schema document</exception>

        public void addSchema(PreparedSchema pschema)
        {
            lock (this)
            {
            
                // The license check runs before the self-test, so adding a schema to itself still
                // requires the feature.
                config.checkLicensedFeature(Configuration.LicenseFeature.SCHEMA_VALIDATION, "schema processing", pschema.getLocalLicenseId());

                if (pschema == this)
                {
                    return;
                }
                else if (pschema is SingleNamespaceSchema)
                {
                    NamespaceUri nsPara = ((SingleNamespaceSchema)pschema).getTargetNamespace();
                    // A single-namespace schema reports its one namespace directly. Otherwise
                    // every target namespace in the incoming schema is marked known.
                    setNamespaceStatus(nsPara, NAMESPACE_KNOWN);
                }
                else
                {
                    foreach (NamespaceUri nsPara in pschema.getTargetNamespaces())
                    {
                        setNamespaceStatus(nsPara, NAMESPACE_KNOWN);
                    }
                }
                // A fresh compiler receives any conflict reports from the merge, separate from
                // whichever compiler built either schema.
                pschema.copyTo(this, config.newSchemaCompiler());
                // The license id of the most recently added schema replaces any earlier one.
                setLocalLicenseId(pschema.getLocalLicenseId());
            }
        }

        /// <summary>
        /// Get the status of a namespace (especially as many schemas as are known to be available
        /// in the schema cache)
        /// </summary>
        /// <param name="namespace">the namespace in which we are interested</param>
        /// <returns>one of NAMESPACE_UNKNOWN, NAMESPACE_UNDER_CONSTRUCTION, NAMESPACE_KNOWN</returns>

        public int getNamespaceStatus(NamespaceUri @namespace)
        {
            lock (this)
            {
                // A namespace with no entry reads as NAMESPACE_UNKNOWN, which is why setting
                // UNKNOWN removes the entry instead of storing it.
                return MapUtils.GetOrDefault(namespaceStatus, @namespace, NAMESPACE_UNKNOWN);
            }
        }

        /// <summary>
        /// Set the status of a namespace
        /// </summary>
        /// <param name="namespace">the namespace in which we are interested</param>
        /// <param name="status">one of NAMESPACE_UNKNOWN, NAMESPACE_UNDER_CONSTRUCTION, NAMESPACE_KNOWN</param>

        public void setNamespaceStatus(NamespaceUri @namespace, int status)
        {
            lock (this)
            {
            if (status == NAMESPACE_UNKNOWN)
            {
                namespaceStatus.Remove(@namespace);
            }
            else
            {
                namespaceStatus.Put(@namespace, status);
            }
            }
        }

        /// <summary>
        /// Method to return a document validator. The method creates a pipeline that includes document validation
        /// and space-stripping as required.
        /// </summary>
        /// <param name="receiver">the receiver to which events are sent</param>
        /// <param name="systemId">the base URI of the document being validated</param>
        /// <param name="validationOptions">options to be used for validation</param>
        /// <param name="initiatingLocation">location to be reported for any validation errors</param>
        /// <returns>
        /// the Receiver to which events should be sent. Events sent to this receiver must represent a complete
        /// document node, including startDocument and endDocument events. For a space-stripping receiver, the structure
        /// must also represent a complete tree (leaving aside namespace undeclarations)
        /// </returns>

        public Receiver getDocumentValidator(Receiver receiver, string systemId, ParseOptions validationOptions, Location initiatingLocation)
        {
            int validationMode = validationOptions.getSchemaValidationMode();
            SpaceStrippingRule stripSpace = validationOptions.getSpaceStrippingRule();
            SchemaType topLevelType = validationOptions.getTopLevelType();
            StructuredQName topLevelElement = validationOptions.getTopLevelElement();
            ValidationParams vParams = validationOptions.getValidationParams();

            PipelineConfiguration pipe = receiver.getPipelineConfiguration();

            // Validation machinery is built only for strict or lax validation, or when a top-level
            // type is given. Skip gets an annotation-removing filter, and any other mode returns
            // the receiver unchanged.
            if (validationMode == Validation.STRICT || validationMode == Validation.LAX || topLevelType != null)
            {

                Receiver tail = receiver;
                // With no rule in the options, the configuration's default space-stripping rule
                // applies. Only the ignorable-whitespace rule inserts a stripper, at the far end
                // of the pipeline.
                if (stripSpace == null)
                {
                    stripSpace = config.getParseOptions().getSpaceStrippingRule();
                }
                if (stripSpace == IgnorableSpaceStrippingRule.INSTANCE)
                {
                    tail = stripSpace.makeStripper(tail);
                }

                // add a validator unless validation=preserve
                ValidationContext vc = new ValidationContext(config.getConversionRules());
                vc.setInitiatingLocation(initiatingLocation);
                vc.setErrorLimit(validationOptions.getValidationErrorLimit());
                vc.setSchema(this);
                // Validation needs a controller, so one is created when the pipeline has none and
                // is marked schema-aware.
                if (pipe.getController() == null)
                {
                    pipe.setController(new Controller(config));
                    pipe.getController().getExecutable().setSchemaAware(true);
                }
                vc.setController(pipe.getController());
                vc.setValidationParams(vParams);
                // The context is registered under this key so that other pipeline stages can find
                // it.
                pipe.setComponent("com.weldelia.ee.validate.ValidationContext", vc);

                if (validationOptions.isCheckEntityReferences())
                {
                    // The entity validator sits downstream of the ID and constraint stages when
                    // entity references are checked.
                    EntityValidator ev = new EntityValidator(tail);
                    ev.setValidationContext(vc);
                    tail = ev;
                }

                allocateInvalidityHandler(validationOptions, vc);

                IdValidator idValidator = new IdValidator(tail);
                idValidator.setValidationContext(vc);
                ConstraintChecker checker = new ConstraintChecker(pipe);
                checker.setValidationContext(vc);
                // Events reaching the tee go both to the ID validator, which forwards to the rest
                // of the pipeline, and to the identity-constraint checker.
                tail = new TeeOutputter(idValidator, checker);

                // If XSD 1.1 is in use, add a tree builder to materialize the content
                // that assertions may need
                tail = allocateAssertionTreeBuilder(tail, pipe, vc);

                ValidationStack stackHead = new ValidationStack(vc, tail, validationMode, topLevelType);
                stackHead.setPipelineConfiguration(pipe);
                vc.setConstraintChecker(checker);
                if (topLevelElement != null)
                {
                    stackHead.setTopLevelElement(new FingerprintedQName(
                            topLevelElement.getPrefix(), topLevelElement.getNamespaceUri(), topLevelElement.getLocalPart()));
                }
                HostLanguage hostLanguage = pipe.getHostLanguage();
                // The error code reported for invalid content depends on the host language and on
                // how validation was requested. XML Schema hosts use no language-specific code.
                if (hostLanguage == HostLanguage.XSLT)
                {
                    if (topLevelType != null)
                    {
                        vc.setErrorCode("XTTE1540");
                    }
                    else if (validationMode == Validation.STRICT)
                    {
                        vc.setErrorCode("XTTE1510");
                    }
                    else
                    {
                        vc.setErrorCode("XTTE1515");
                    }
                }
                else if (hostLanguage == HostLanguage.XQUERY)
                {
                    vc.setErrorCode("XQDY0027");
                }
                else if (hostLanguage == HostLanguage.XML_SCHEMA)
                {
                    vc.setErrorCode(null);
                }
                XSIAttributeHandler attHandler = new XSIAttributeHandler(stackHead);
                attHandler.setSystemId(systemId);
                AttributeInheritor attInheritor = new AttributeInheritor(attHandler);
                vc.setAttributeInheritor(attInheritor);
                attHandler.setValidationContext(vc);

                PathMaintainer pm = new PathMaintainer(attInheritor);
                pipe.setComponent("net.sf.saxon.event.PathMaintainer", pm);
                DocumentValidator dv = new DocumentValidator(pm,
                        hostLanguage == HostLanguage.XSLT ? "XTTE1550" : "XQDY0061");
                LocationCopier copier = new LocationCopier(true, systemId);
                // Copying nodes informs the location copier, so copied elements keep their source
                // locations for error messages.
                pipe.setCopyInformee(copier.notifyElementNode);
                vc.startValidation(systemId);

                return dv;

            }
            else if (validationMode == Validation.SKIP)
            {
                SkipValidator sv = new SkipValidator(receiver);
                ValidationContext vc = new ValidationContext(config.getConversionRules());
                sv.setValidationContext(vc);
                sv.setSystemId(systemId);
                return sv;
            }
            else
            {
                return receiver;
            }
        }

        /// <summary>
        /// Method to return an element validator
        /// </summary>
        /// <param name="receiver">the receiver to which events are sent</param>
        /// <param name="options">options to be used for validation</param>
        /// <param name="location">location to be reported for any validation errors</param>
        /// <returns>
        /// the Receiver to which events should be sent. Events sent to this receiver must represent a complete subtree
        /// of an element node, including startDocument and endDocument events. For a space-stripping receiver, the structure
        /// must also represent a complete tree (leaving aside namespace undeclarations).
        /// </returns>

        public Receiver getElementValidator(Receiver receiver, ParseOptions options, Location location)
        {
            int validationMode = options.getSchemaValidationMode();
            SchemaType topLevelType = options.getTopLevelType();
            StructuredQName topLevelElement = options.getTopLevelElement();

            if (validationMode == Validation.SKIP)
            {
                // Under skip, a filter is added only when the receiver keeps type annotations, so
                // that existing annotations are removed.
                if (receiver.usesTypeAnnotations())
                {
                    // ensure that type annotations are removed
                    return new SkipValidator(receiver);
                }
                else
                {
                    return receiver;
                }
            }

            Receiver head = receiver;

            PipelineConfiguration pipe = receiver.getPipelineConfiguration();
            // Errors are recoverable when either the configuration asks for validation warnings or
            // the options ask to continue after errors.
            pipe.setRecoverFromValidationErrors(config.isValidationWarnings() || options.isContinueAfterValidationErrors());

            ValidationContext vc = new ValidationContext(config.getConversionRules());
            vc.setErrorLimit(options.getValidationErrorLimit());
            vc.setController(pipe.getController());
            vc.setValidationParams(options.getValidationParams());
            vc.setInitiatingLocation(location);
            vc.setSchema(this);

            allocateInvalidityHandler(options, vc);

            ConstraintChecker checker = new ConstraintChecker(pipe);
            checker.setValidationContext(vc);
            head = new TeeOutputter(head, checker);
            vc.setConstraintChecker(checker);

            // Add an assertion tree builder if needed

            head = allocateAssertionTreeBuilder(head, pipe, vc);

            ContentValidator initialComponentValidator = null;
            if (validationMode == Validation.BY_TYPE)
            {
                IList<ValidationFailure> failures = new List<ValidationFailure>(1);
                initialComponentValidator = ContentValidator.makeValidatorForType(
                        null, topLevelType, vc, head, failures);
                if (failures.Count != 0)
                {
                    // Only the first failure is raised, even if several were collected.
                    throw failures[0].makeException();
                }
                initialComponentValidator.setContainingElement(options.getTopLevelElement(), location);

                initialComponentValidator.setValidationContext(vc);
            }
            else if (validationMode != Validation.PRESERVE)
            {
                // Every mode other than by-type and preserve needs an element name to locate the
                // starting declaration.
                if (topLevelElement == null)
                {
                    throw new Saxon.Ejava.lang.IllegalArgumentException(
                            "When validating an element, either a type or an element name must be supplied");
                }
                ElementDecl edecl = (ElementDecl)getElementDecl(topLevelElement);
                // An element with type alternatives gets no initial validator here. The validation
                // stack then chooses the type from the element's attributes when it starts.
                if (edecl == null || !edecl.hasTypeAlternatives())
                {
                    IList<ValidationFailure> failures = new List<ValidationFailure>(1);
                    initialComponentValidator = ContentValidator.makeValidator(edecl,
                                                                               topLevelElement,
                                                                               location, vc, topLevelType,
                                                                               validationMode, pipe, head, failures);
                    if (failures.Count != 0)
                    {
                        throw failures[0].makeException();
                    }
                }
            }

            // The stack itself always runs in strict mode. The requested mode takes effect through
            // the initial validator built above.
            ValidationStack stackHead = new ValidationStack(vc, head, Validation.STRICT, null);
            stackHead.setPipelineConfiguration(pipe);
            HostLanguage hostLanguage = pipe.getHostLanguage();
            if (hostLanguage == HostLanguage.XSLT)
            {
                if (validationMode == Validation.BY_TYPE)
                {
                    vc.setErrorCode("XTTE1540");
                }
                else if (validationMode == Validation.STRICT)
                {
                    vc.setErrorCode("XTTE1510");
                }
                else
                {
                    vc.setErrorCode("XTTE1515");
                }
            }
            else if (hostLanguage == HostLanguage.XQUERY)
            {
                vc.setErrorCode("XQDY0027");
            }
            else if (hostLanguage == HostLanguage.XML_SCHEMA)
            {
                vc.setErrorCode(null);
            }
            if (initialComponentValidator != null)
            {
                stackHead.setInitialValidator(initialComponentValidator);
            }
            XSIAttributeHandler attHandler = new XSIAttributeHandler(stackHead);
            AttributeInheritor attInheritor = new AttributeInheritor(attHandler);
            vc.setAttributeInheritor(attInheritor);
            attHandler.setValidationContext(vc);
            // Events flow from the returned attribute inheritor through the xsi handler and
            // validation stack to the assertion builder, if present, and then to the tee.
            head = attInheritor;
            vc.startValidation(location.getSystemId());

            return head;
        }

        private void allocateInvalidityHandler(ParseOptions validationOptions, ValidationContext vc)
        {
            // An invalidity handler in the options takes precedence. Without one, error reports go
            // to the options' reporter, then to the controller's, and finally to a new reporter
            // from the configuration.
            if (validationOptions.getInvalidityHandler() == null)
            {
                ErrorReporter reporter = validationOptions.getErrorReporter();
                if (reporter == null)
                {
                    Controller controller = vc.getController();
                    if (controller != null)
                    {
                        reporter = controller.getErrorReporter();
                    }
                    else
                    {
                        reporter = config.makeErrorReporter();
                    }
                }
                
                vc.setInvalidityHandler(
                        new InvalidityHandlerWrappingErrorReporter(reporter));
            }
            else
            {
                vc.setInvalidityHandler(validationOptions.getInvalidityHandler());
            }
        }

        private Receiver allocateAssertionTreeBuilder(Receiver destination, PipelineConfiguration pipe, ValidationContext vc)
        {
            // Whether an assertion tree builder is added depends on the configuration's XSD
            // version, not on this schema's xsdVersion field. Under 1.0 the destination is
            // returned unchanged.
            if (config.getXsdVersion() == 11)
            {
                bool assertionsCanSeeComments = config.getBooleanProperty(Feature<bool>.ASSERTIONS_CAN_SEE_COMMENTS);
                AssertionTreeBuilder atb = new AssertionTreeBuilder(destination, assertionsCanSeeComments);
                atb.setPipelineConfiguration(pipe);
                vc.setAssertionTreeBuilder(atb);
                pipe.setComponent("com.weldelia.ee.validate.AssertionTreeBuilder", atb);
                destination = atb;
            }
            return destination;
        }

        /// <summary>
        /// Validate an attribute value supplied in API calls.
        /// </summary>
        /// <param name="nodeName">the name of the attribute</param>
        /// <param name="value">the value of the attribute</param>
        /// <param name="validation">On entry this must be set to one of <c>Validation.LAX</c> or <c>Validation.STRICT</c>.
        /// Typically the method is called with validation set to strict, and if no schema declaration is
        /// found, it is then re-called with it set to lax, so that processing continues as if no validation
        /// had been requested.</param>
        ///  <returns> the simple type of the attribute if it is defined in the
        /// schema and validation was successful
        /// </returns>
        /// <exception cref="ValidationFailure">if neither global nor local declarations are found</exception>

        public SimpleType validateAttribute(NodeName nodeName, UnicodeString value, int validation)
        {
            AttributeDecl decl = (AttributeDecl)getAttributeDecl(nodeName);
            if (decl == null)
            {
                // Strict mode fails with XTTE1512 when there is no global declaration. Lax mode
                // returns untypedAtomic so that processing continues as if unvalidated.
                if (validation == Validation.STRICT)
                {
                    ValidationFailure vfe = new ValidationFailure("No global attribute declaration found for attribute " +
                                                     nodeName.getDisplayName());
                    vfe.setErrorCode("XTTE1512");
                    throw vfe.makeException();
                }
                else
                {
                    // it's lax
                    return BuiltInAtomicType.UNTYPED_ATOMIC;
                }
            }
            SimpleType type = decl.getSimpleType();
            // A parentless attribute has no in-scope namespaces, so a QName or NOTATION value
            // could not be resolved. Such types are rejected with XTTE1545.
            if (type.isNamespaceSensitive())
            {
                ValidationFailure vfe2 = new ValidationFailure("Cannot create a parentless attribute whose type is namespace-sensitive (such as xs:QName)");
                vfe2.setSchemaType(type);
                vfe2.setErrorCode("XTTE1545");
                throw vfe2.makeException();
            }
            // The value is checked against a resolver that binds no namespaces, which is
            // consistent with the namespace-sensitive types already being rejected above.
            ValidationFailure vf = type.validateContent(value, DummyNamespaceResolver.INSTANCE, config.getConversionRules());
            if (vf != null)
            {
                vf.setSchemaType(type);
                // The failure code follows the requested mode: XTTE1510 for strict and XTTE1515
                // for lax.
                vf.setErrorCode(validation == Validation.STRICT ? "XTTE1510" : "XTTE1515");
                throw vf.makeException();
            }
            return type;
        }

        /// <summary>
        /// Compile a complex type into a CompiledComplexType object
        /// </summary>
        /// <param name="compiler">the SchemaCompiler handling the compilation</param>
        /// <param name="type">the type to be compiled</param>
        /// <returns> the compiled type</returns>

        public CompiledComplexType compileComplexType(SchemaCompiler compiler, UserComplexType type)
        {
            CompiledComplexType built = getCompiledComplexType(type);
            if (built != null)
            {
                return built;
            }
            // The compiled type is registered before its machinery is built, so a recursive
            // request for the same type returns this instance instead of building it again.
            built = new CompiledComplexType(this, type);
            compiledComplexTypes.Put(type, built);
            built.buildValidationMachinery(compiler, this);
            return built;
        }

        public CompiledComplexType rebuildComplexType(UserComplexType type, FiniteStateMachine fsm)
        {
            CompiledComplexType built = getCompiledComplexType(type);
            if (built != null)
            {
                return built;
            }
            // Rebuilding reuses a supplied state machine, and no validation machinery is built. An
            // already compiled type is returned unchanged and the machine is ignored.
            built = new CompiledComplexType(this, type, fsm);
            compiledComplexTypes.Put(type, built);
            return built;
        }

        public static bool apparentlyEqual(SchemaType t1, SchemaType t2)
        {
            if (t1 == t2)
            {
                return true;
            }
            // Types of different runtime classes are never considered equal, even when their names
            // match.
            if (t1.GetType() != t2.GetType())
            {
                return false;
            }

            // User-defined types are compared by their own structural test. Only built-in types
            // reach the fingerprint comparison at the end.
            if (t1 is UserSimpleType)
            {
                return ((UserSimpleType)t1).apparentlyEquals(t2);
            }

            if (t1 is UserComplexType)
            {
                return ((UserComplexType)t1).apparentlyEquals(t2);
            }

            // the same built-in type always gives rise to the same instance
            return t1.getFingerprint() == t2.getFingerprint();
        }
    }
    
}
