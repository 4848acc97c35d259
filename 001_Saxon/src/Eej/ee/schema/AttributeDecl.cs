/*
 * Models an attribute declaration, global or local, holding its name with a name-pool fingerprint,
 * a reference to its simple type, and an optional fixed or default value constraint. Schema
 * compilation calls fixup to resolve the type reference, then validate. validate rejects complex
 * types, applies the xml:id and XSD 1.0 xs:ID rules, and converts the value constraint to a typed
 * value against the resolved type. apparentlyEquals and isSameDeclaration both start from
 * fingerprint equality; serialize and getComponentAsFunction expose the declaration's properties.
 */
using System;
using Saxon.Eej.config;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.schema {

    // A user-defined attribute declaration.

    public sealed class AttributeDecl : SchemaStructure, ComponentWithValueConstraint, UserSchemaComponent, SerializableSchemaComponent,
        Saxon.Hej.type.IAttributeDecl {

        /// <summary>
        /// Set for a local declaration inside a complex type; the "scope" parent property prefers
        /// this over the containing attribute group.
        /// </summary>
        private UserComplexType containingComplexType;
        private AttributeGroupDecl containingAttributeGroup;
        private ValueConstraint valueConstraint;
        /// <summary>
        /// Fixed at construction, and it decides the scope variety and whether serialize writes
        /// containingComplexType.
        /// </summary>
        private readonly bool global;
        private StructuredQName attributeName;
        /// <summary>
        /// Name-pool fingerprint, either supplied with the name or allocated from the
        /// configuration's name pool; it drives the xml:id check and both comparison methods.
        /// </summary>
        private int fingerprint;
        /// <summary>
        /// Resolved during fixup and validate; getSimpleType casts its target, so it must be set
        /// before the type is read.
        /// </summary>
        private TypeReference simpleTypeRef;
        /// <summary>
        /// Passed to makeTypedValue when the value constraint is converted to a typed value.
        /// </summary>
        private NamespaceResolver namespaceResolver;
        private bool inheritable;

        public AttributeDecl(EnterpriseConfiguration config, bool global)
        {
            this.global = global;
            setConfiguration(config);
        }

        public bool isGlobal()
        {
            return global;
        }

        public void setContainingComplexType(UserComplexType type)
        {
            containingComplexType = type;
        }

        public UserComplexType getContainingComplexType()
        {
            return containingComplexType;
        }

        public void setContainingAttributeGroup(AttributeGroupDecl type)
        {
            containingAttributeGroup = type;
        }

        public AttributeGroupDecl getContainingAttributeGroup()
        {
            return containingAttributeGroup;
        }

        /*@NotNull*/
        public string getName()
        {
            return attributeName.getLocalPart();
        }

        public NamespaceUri getTargetNamespace()
        {
            return attributeName.getNamespaceUri();
        }

        public string getDisplayName()
        {
            return attributeName.getDisplayName();
        }

        public void setAttributeName(StructuredQName attributeName, int fingerprint)
        {
            this.attributeName = attributeName;
            this.fingerprint = fingerprint;
        }

        /// <summary>
        /// Allocates the fingerprint from the configuration's name pool, which relies on the
        /// configuration the constructor has already set.
        /// </summary>
        public void setAttributeName(StructuredQName attributeName)
        {
            this.attributeName = attributeName;
            fingerprint = getConfiguration().getNamePool()
                .allocateFingerprint(attributeName.getNamespaceUri(), attributeName.getLocalPart());
        }

        public StructuredQName getComponentName()
        {
            return attributeName;
        }

        public NamespaceResolver getNamespaceResolver() {
            return namespaceResolver;
        }

        public void setTypeReference(TypeReference type)
        {
            simpleTypeRef = type;
        }

        public int getFingerprint()
        {
            return fingerprint;
        }

        public SimpleType getSimpleType()
        {
            // Fails if no reference has been set or if its target is not a SimpleType.
            return (SimpleType)simpleTypeRef.getTarget();
        }

        /*@NotNull*/
        public SimpleType getType()
        {
            return getSimpleType();
        }

        public ValueConstraint getValueConstraint()
        {
            return valueConstraint;
        }

        /// <summary>
        /// Retargets an existing reference; otherwise it creates one keyed by the type's
        /// fingerprint and points it at the type.
        /// </summary>
        public void setSimpleType(SimpleType simpleType)
        {
            if (simpleTypeRef != null) {
                simpleTypeRef.setTarget(simpleType);
            } else {
                simpleTypeRef = new TypeReference(simpleType.getFingerprint(), getConfiguration(), null);
                simpleTypeRef.setTarget(simpleType);
            }
        }

        public void setValueConstraint(ValueConstraint vc)
        {
            valueConstraint = vc;
        }

        public void setNamespaceResolver(NamespaceResolver resolver) {
            namespaceResolver = resolver;
        }

        public void setInheritable(bool inherit)
        {
            inheritable = inherit;
        }

        public bool isInheritable()
        {
            return inheritable;
        }

        public override bool fixup(SchemaCompiler compiler)
        {
            // Only an UNVALIDATED declaration resolves its type. Any other status, for example
            // VALIDATING on a re-entrant call, skips resolution and ends as VALIDATED with true.
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED) {
                // Marked VALIDATING before resolving, so a cycle through this declaration does not
                // recurse again.
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                SchemaType type = (SchemaType)PreparedSchema.validateReference(simpleTypeRef, compiler, false);

                // A user-defined type that is not already invalid is fixed up too, and a failed
                // fixup is treated as if the type were missing.
                if (type is UserSchemaComponent && type.getValidationStatus() != SchemaValidationStatus.INVALID &&
                    !((UserSchemaComponent)type).fixup(compiler)) {
                    type = null;
                }
                // A missing or invalid type marks this declaration INVALID and reports failure.
                if (type == null || type.getValidationStatus() == SchemaValidationStatus.INVALID) {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
            }
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        public override bool validate(/*@NotNull*/ SchemaCompiler compiler)
        {
            // A failed fixup ends validation at once, with no further errors reported.
            if (getFixupStatus() == SchemaValidationStatus.INVALID) {
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            bool ok = true;

            /*@Nullable*/
            SchemaType type = (SchemaType)PreparedSchema.validateReference(simpleTypeRef, compiler, false);
            // An unresolved reference ends validation here with success and raises no error at
            // this point.
            if (type == null) {
                return true;
            }

            if (type.isComplexType()) {
                string message = "The complex type " + type.getDescription() +
                                 " cannot be used as the type of an attribute";
                compiler.error(message, this);
                return false;
            }

            /*@Nullable*/
            SimpleType stype = (SimpleType)type;
            // A SimpleTypeDefinition is replaced by its working type, and the reference is
            // retargeted so later getSimpleType calls return that working type.
            if (stype is Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition) {
                stype = ((Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition)stype).getWorkingType();
                simpleTypeRef.setTarget(stype);
            }
            SimpleType dtype = stype;
            // The working type can be null, which is reported as an unspecified attribute type.
            if (dtype == null) {
                string message = "The type of attribute " + Err.wrap(getDisplayName(), Err.ATTRIBUTE) + " has not been specified";
                compiler.error(message, this);
                return ok = false;
            }

            if (dtype is UserSimpleType) {
                // A user type's validation result becomes ok, but the checks below still run.
                ok = ((UserSimpleType)dtype).validate(compiler);
            }

            // Applies whatever ok is: an xml:id declaration must have exactly xs:ID as its type.
            if (getFingerprint() == StandardNames.XML_ID) {
                if (dtype.getFingerprint() != StandardNames.XS_ID) {
                    compiler.error("If the xml:id attribute is used, it must be of type xs:ID", this);
                    return false;
                }
            }

            // XSD 1.0 only, and only while ok. It compares the built-in base type, so a user type
            // restricting xs:ID with a default value is an error under 1.0 but accepted under 1.1.
            if (ok && compiler.getLanguageVersion() == 10) {
                // On 1.0: Check that xs:ID types don't specify default or fixed values
                if (getValueConstraint() != null &&
                    dtype.getBuiltInBaseType().getFingerprint() == StandardNames.XS_ID) {
                    compiler.error("An attribute of type xs:ID must have no fixed or default value", this);
                    return false;
                }
            }

            if (valueConstraint != null) {
                // The conversion result replaces ok, so this step decides the final outcome
                // whenever a constraint exists.
                ok = valueConstraint.makeTypedValue(compiler, dtype, getNamespaceResolver(), this);
            }

            return ok;
        }

        /// <summary>
        /// Returns false for null or non-AttributeDecl input and true for the same object.
        /// Otherwise it needs equal fingerprints and apparently equal types; the fixed-value test
        /// is one-way, so if this declaration has no fixed value, the other's fixed value is
        /// ignored.
        /// </summary>
        public bool apparentlyEquals(object other)
        {
            AttributeDecl o = other as AttributeDecl;
            if (o == null) {
                return false;
            }
            if (this == other) {
                return true;
            }
            return getFingerprint() == o.getFingerprint()
                   && PreparedSchema.apparentlyEqual(getType(), o.getType())
                   && (getFixedValueLexicalForm() == null ||
                       getFixedValueLexicalForm().Equals(o.getFixedValueLexicalForm()));
        }

        public bool isSameDeclaration(AttributeDecl other)
        {
            // The && binds tighter than ||: the objects are identical, or their fingerprints match
            // and they also share a location or lie in one of the reserved namespaces.
            return this == other || getFingerprint() == other.getFingerprint()
                                 && (hasSameLocation(other)
                                     || getTargetNamespace().Equals(NamespaceUri.XML)
                                     || getTargetNamespace().Equals(NamespaceUri.SCHEMA)
                                     || getTargetNamespace().Equals(NamespaceUri.SCHEMA_INSTANCE)
                                     // The same attribute may be declared both in a schema for the
                                     // host language and literally in a schema for a used namespace;
                                     // such declarations in the reserved namespaces must not conflict.
                                     );
        }

        public void serialize(SchemaModelSerializer serializer)
        {
            string idn = serializer.getId(this, true);
            serializer.startElement("attribute");
            serializer.emitAttribute("id", idn);
            if (getName() != null) {
                serializer.emitAttribute("name", getName());
                // The targetNamespace attribute is omitted for a null or empty namespace.
                if (getTargetNamespace() != null && !getTargetNamespace().isEmpty()) {
                    serializer.emitAttribute("targetNamespace", getTargetNamespace().ToString());
                }
            }
            SimpleType type = getType();
            serializer.emitAttribute("type", serializer.getTypeLink(type));
            serializer.emitAttribute("global", isGlobal() ? "true" : "false");
            serializer.emitAttribute("inheritable", isInheritable() ? "true" : "false");
            if (!isGlobal() && getContainingComplexType() != null) {
                serializer.emitAttribute("containingComplexType",
                    serializer.getId(getContainingComplexType(), false));
            }
            // A default value is written both as this attribute and through the value constraint's
            // own serialization; a fixed value appears only through the latter.
            if (getDefaultValueLexicalForm() != null) {
                serializer.emitAttribute("default", getDefaultValueLexicalForm().ToString());
            }
            if (getValueConstraint() != null) {
                getValueConstraint().serialize(serializer);
            }
            serializer.endElement();
        }

        /*@NotNull*/
        public override FunctionItem getComponentAsFunction()
        {
            // Captured for the lambda. "scope" returns a nested accessor whose "parent" is empty
            // for global declarations; otherwise it is the containing complex type, then the
            // attribute group, then empty.
            AttributeDecl thisAttributeDecl = this;
            return accessorFunction(arg => {
                string property = arg.head().getStringValue();
                return property switch
                {
                    "class" => SV_ATTRIBUTE_DECLARATION,
                    "implementation" => new ObjectValue<AttributeDecl>(thisAttributeDecl),
                    "name" => new StringValue(getName(), BuiltInAtomicType.NCNAME),
                    "target namespace" => new AnyURIValue(getTargetNamespace().toUnicodeString()),
                    "type definition" => getType().getComponentAsFunction(),
                    "scope" => accessorFunction(arg1 => {
                        return arg1.head().getStringValue() switch
                        {
                            "class" => SV_SCOPE,
                            "variety" => isGlobal() ? SV_GLOBAL : SV_LOCAL,
                            "parent" => isGlobal()
                                ? EmptySequence.INSTANCE
                                : getContainingComplexType() != null
                                    ? getContainingComplexType().getComponentAsFunction()
                                    : getContainingAttributeGroup() != null
                                        ? getContainingAttributeGroup().getComponentAsFunction()
                                        : EmptySequence.INSTANCE,
                            _ => EmptySequence.INSTANCE
                        };
                    }),
                    "value constraint" => getValueConstraintAsFunction(this),
                    "inheritable" => BooleanValue.get(isInheritable()),
                    _ => EmptySequence.INSTANCE
                };
            });
        }

        public override String ToString()
        {
            return "AttributeDeclaration " + getName();
        }

        /// <summary>
        /// Since there is only one value constraint, at most one of this method and
        /// getDefaultValueConstraint returns non-null.
        /// </summary>
        public ValueConstraint getFixedValueConstraint()
        {
            ValueConstraint vc = getValueConstraint();
            if (vc != null && vc.getVariety() == ValueConstraint.Variety.FIXED) {
                return vc;
            } else {
                return null;
            }
        }

        public ValueConstraint getDefaultValueConstraint()
        {
            ValueConstraint vc = getValueConstraint();
            if (vc != null && vc.getVariety() == ValueConstraint.Variety.DEFAULT) {
                return vc;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Reads this declaration's own constraint and returns it as a function, or an empty
        /// sequence when there is none.
        /// </summary>
        public Sequence getValueConstraintAsFunction(ComponentWithValueConstraint att)
        {
            if (getValueConstraint() != null) {
                return getValueConstraint().asFunction();
            } else {
                return EmptySequence.INSTANCE;
            }
        }

        /*@Nullable*/
        public UnicodeString getFixedValueLexicalForm()
        {
            // Null when there is no constraint or when the constraint is a default rather than
            // fixed; getDefaultValueLexicalForm mirrors this.
            ValueConstraint vc = getFixedValueConstraint();
            return vc?.getLexicalForm();
        }

        /*@Nullable*/
        public AtomicSequence getFixedValue()
        {
            ValueConstraint vc = getFixedValueConstraint();
            return vc?.getValue();
        }

        /*@Nullable*/
        public UnicodeString getDefaultValueLexicalForm()
        {
            ValueConstraint vc = getDefaultValueConstraint();
            return vc?.getLexicalForm();
        }

        /*@Nullable*/
        public AtomicSequence getDefaultValue()
        {
            ValueConstraint vc = getDefaultValueConstraint();
            return vc?.getValue();
        }

        /// <summary>
        /// Fixed strings returned for the "class" property and for the nested scope accessor.
        /// </summary>
        private static readonly StringValue SV_ATTRIBUTE_DECLARATION = new StringValue(Latin1.of("Attribute Declaration"));
        private static readonly StringValue SV_SCOPE = new StringValue(Latin1.of("Scope"));
        private static readonly StringValue SV_GLOBAL = new StringValue(Latin1.of("global"));
        private static readonly StringValue SV_LOCAL = new StringValue(Latin1.of("local"));

    }
}
