using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.sxpath;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Represents a single type alternative within an element declaration, and hence provides a property
    /// getComponentAsFunction() which returns a function item mapping selected property names to property
    /// values (the empty sequence if the property name is unknown
    /// </summary>

    public class TypeAlternative : SchemaStructure, SchemaComponent
    {

        private readonly XPathExpression condition;
        private readonly string conditionText;
        private NamespaceResolver namespaceContext;
        private string baseURI;
        private NamespaceUri defaultNamespace;
        private IDictionary<StructuredQName, XPathVariable> declaredParams;
        private static readonly StringValue SV_TYPE_ALTERNATIVE =
            new StringValue("Type Alternative");

        private TypeReference typeReference;

        public TypeAlternative(EnterpriseConfiguration config, XPathExpression condition, string text) {
            setConfiguration(config);
            this.condition = condition;
            this.conditionText = text;
        }

        public XPathExpression getCondition()
        {
            return condition;
        }

        public string getConditionText()
        {
            return conditionText;
        }

        public void setDefaultElementNamespace(NamespaceUri @namespace)
        {
            defaultNamespace = @namespace;
        }

        public NamespaceUri getDefaultElementNamespace()
        {
            return defaultNamespace;
        }

        public void setNamespaceContext(NamespaceResolver resolver)
        {
            namespaceContext = resolver;
        }

        public NamespaceResolver getNamespaceContext()
        {
            return namespaceContext;
        }

        public void setBaseURI(string baseURI)
        {
            this.baseURI = baseURI;
        }

        public string getBaseURI()
        {
            return baseURI;
        }

        public void setTypeReference(TypeReference type)
        {
            typeReference = type;
        }

        public TypeReference getTypeReference()
        {
            return typeReference;
        }

        public void setParameters(IDictionary<StructuredQName, XPathVariable> parameters)
        {
            declaredParams = parameters;
        }

        public IDictionary<StructuredQName, XPathVariable> getParameters()
        {
            return declaredParams;
        }

        /**
         * Get the type determined by this type alternative
         * @return the type
         */

        public SchemaType getSchemaType() {
            // Throws if the reference is unresolved, because getTarget on a TypeReference returns
            // the target as it stands.
            return (SchemaType)typeReference.getTarget();
        }

        /**
         * Perform three-phase validation: compile, fixup, validate. Three-phase validation
         * is used to validate references to named schema components.
         *
         * @param compiler the schema processor
         * @throws SchemaException if the schema component is invalid
         * @return true if the referenced type was resolved and fixed up successfully
         */

        public override bool fixup(SchemaCompiler compiler)
        {
            // A null result means the type could not be resolved. The fixup status is then set to
            // INVALID and the method returns false.
            SchemaType type = (SchemaType)PreparedSchema.validateReference(typeReference, compiler, false);
            if (type == null)
            {
                setFixupStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            if (type is UserSchemaComponent) {
                return ((UserSchemaComponent)type).fixup(compiler);
            } else {
                return true;
            }

        }

        /**
         * Write this type alternative as part of the serialized schema component model
         * @param serializer the destination for the serialized component
         */

        public void serialize(SchemaModelSerializer serializer) {
            serializer.startElement("alternativeType");
            serializer.emitNamespaceContext(getNamespaceContext());
            // An alternative with no condition text is written with a test of "true()", meaning it
            // always applies.
            serializer.emitAttribute("test", conditionText == null ? "true()" : conditionText);
            serializer.emitAttribute("type", serializer.getTypeLink((SchemaType)typeReference.getTarget()));
            // The default namespace must have been set before serializing, otherwise ToString
            // fails on null.
            serializer.emitAttribute("defaultNamespace", getDefaultElementNamespace().ToString());
            serializer.emitAttribute("xml:base", getBaseURI());
            serializer.endElement();
        }

        public override FunctionItem getComponentAsFunction() {

            // Captures this object in a local variable so the "implementation" property can wrap
            // the alternative itself.
            TypeAlternative thisTypeAlternative = this;
            return accessorFunction(new SimpleUnaryFunction.Lambda((Sequence arg) => {
                string property = arg.head().getStringValue();
                switch (property) {
                    case "class":
                        return SV_TYPE_ALTERNATIVE;
                    case "implementation":
                        return new ObjectValue<TypeAlternative>(thisTypeAlternative);
                    case "test":
                        return makeXPathExpressionPropertyRecord(conditionText, namespaceContext, baseURI);
                    case "type definition":
                        // The target is resolved only when this property is asked for, not when
                        // the function is built.
                        return getTypeReference().getTarget().getComponentAsFunction();
                    default:
                        return EmptySequence.INSTANCE;
                }
            }));
        }
    }
}
