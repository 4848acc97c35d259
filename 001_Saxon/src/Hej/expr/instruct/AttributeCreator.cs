namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>The base of xsl:attribute instructions with a fixed or a computed name.</summary>
    public abstract class AttributeCreator : SimpleNodeConstructor
    {
        /// <summary>
        /// With STRIP and no schema type, the attribute is annotated as untypedAtomic.
        /// </summary>
        private int validationAction = Validation.STRIP;
        private SimpleType schemaType;
        private int options = ReceiverOption.NONE;

        protected AttributeCreator(Expression select) : base(select)
        {
        }

        public override int getNodeKind() => Type.ATTRIBUTE;

        public int getValidationAction() => validationAction;

        public void setValidationAction(int action, SimpleType type)
        {
            validationAction = action;
            schemaType = type;
        }

        public SimpleType getSchemaType() => schemaType;

        /// <summary>Set the receiver options, for example REJECT_DUPLICATES (an XQuery attribute constructor).</summary>
        public void setOptions(int options)
        {
            this.options = options;
        }

        public int getOptions() => options;

        public override void processValue(UnicodeString value, Outputter output, XPathContext context)
        {
            NodeName name = evaluateNodeName(context);
            // The value is validated before it is written, so an invalid value raises its error
            // before any output.
            output.attribute(name, validate(name, value, context), value.ToString(), getLocation(), options);
        }

        public override Item evaluateItem(XPathContext context)
        {
            tree.util.Orphan o = (tree.util.Orphan)base.evaluateItem(context);
            // On this path the orphan node is built first and then given its type annotation.
            o.setTypeAnnotation(validate(NameOfNode.makeName(o), o.getUnicodeStringValue(), context));
            return o;
        }

        /// <summary>The type annotation of the attribute: its type, which the value must be valid for (XTTE1540), or by the schema's declaration (strict or lax validation).</summary>
        private SimpleType validate(NodeName name, UnicodeString value, XPathContext context)
        {
            // An explicit type takes priority over the validation action.
            if (schemaType != null)
            {
                ValidationFailure failure = schemaType.validateContent(value, getRetainedStaticContext(), context.getConfiguration().getConversionRules());
                if (failure != null)
                {
                    throw new trans.XPathException("Attribute " + name.getDisplayName() + " is not valid for the type " + schemaType.getDescription() + ": " + failure.getMessage(), "XTTE1540", getLocation());
                }
                return schemaType;
            }
            // Only strict and lax validation consult the imported schema. Every other action gives
            // untypedAtomic.
            return validationAction is Validation.STRICT or Validation.LAX
                ? getRetainedStaticContext().getImportedSchema().validateAttribute(name.getStructuredQName(), value, validationAction) : BuiltInAtomicType.UNTYPED_ATOMIC;
        }
    }
}
