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
            output.attribute(evaluateNodeName(context), schemaType ?? BuiltInAtomicType.UNTYPED_ATOMIC, value.ToString(), getLocation(), options);
        }

        public override Item evaluateItem(XPathContext context)
        {
            tree.util.Orphan o = (tree.util.Orphan)base.evaluateItem(context);
            o.setTypeAnnotation(schemaType ?? BuiltInAtomicType.UNTYPED_ATOMIC);
            return o;
        }
    }
}
