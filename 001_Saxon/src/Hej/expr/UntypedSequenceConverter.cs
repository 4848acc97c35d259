namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>Converts the untypedAtomic values of a sequence to a required type; other values pass unchanged.</summary>
    public sealed class UntypedSequenceConverter : AtomicSequenceConverter
    {
        public UntypedSequenceConverter(Expression sequence, AtomicType requiredItemType) : base(sequence, requiredItemType)
        {
        }

        public override Converter allocateConverter(Configuration config, bool allowNull)
        {
            // The converter is null when the conversion rules define no conversion from
            // xs:untypedAtomic to the required type.
            Converter c = config.getConversionRules().getConverter(BuiltInAtomicType.UNTYPED_ATOMIC, requiredItemType);
            // With allowNull the caller accepts a null converter. The XPTY0004 error is then
            // raised only when an untyped value actually has to be converted.
            if (c == null && !allowNull)
            {
                throw new XPathException("Cannot convert xs:untypedAtomic to " + requiredItemType.getDisplayName(), "XPTY0004", getLocation()).asTypeError();
            }
            return c;
        }

        public override string getExpressionName() => "convertUntyped";

        public override ItemType getItemType()
        {
            ItemType source = getBaseExpression().getItemType().getAtomizedItemType();
            // If the base yields only untyped values, or only the required type, every output has
            // the required type. Otherwise other types pass through unchanged, so only
            // anyAtomicType can be promised.
            return source.Equals(BuiltInAtomicType.UNTYPED_ATOMIC) || source.Equals(requiredItemType) ? requiredItemType : (ItemType)BuiltInAtomicType.ANY_ATOMIC;
        }

        protected override AtomicValue convertItem(AtomicValue item, XPathContext context)
        {
            // Values that are not untyped are returned as they are and are not checked against the
            // required type.
            if (!item.isUntypedAtomic())
            {
                return item;
            }
            // An already allocated converter is reused. Otherwise one is allocated here, which
            // throws XPTY0004 if no conversion exists.
            Converter c = converter ?? allocateConverter(context.getConfiguration(), false);
            try
            {
                return c.convert(item).asAtomic();
            }
            catch (XPathException e)
            {
                throw e.maybeWithLocation(getLocation());
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            UntypedSequenceConverter a = new UntypedSequenceConverter(getBaseExpression().copy(rebindings), requiredItemType);
            // The copy keeps the allocated converter, because the required type is the same.
            a.converter = converter;
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }
    }
}
