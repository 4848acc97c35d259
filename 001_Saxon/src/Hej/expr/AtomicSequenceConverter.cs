namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Converts each atomic value of a sequence to a required atomic type, by the casting rules.
    /// The converter is chosen statically when the input type is known, otherwise per item.
    /// </summary>
    public class AtomicSequenceConverter : UnaryExpression
    {
        public override string getStreamerName() => "AtomicSequenceConverter";

        protected AtomicType requiredItemType;
        protected Converter converter;

        public AtomicSequenceConverter(Expression sequence, AtomicType requiredItemType) : base(sequence)
        {
            this.requiredItemType = requiredItemType;
        }

        public Converter getConverter() => converter;

        public void setConverter(Converter converter)
        {
            this.converter = converter;
        }

        public void allocateConverterStatically(Configuration config, bool allowNull)
        {
            converter = allocateConverter(config, allowNull);
        }

        /// <summary>
        /// The converter from the static type of the input, or null when that type does not fix it;
        /// a static type that can never be converted is XPTY0004 unless allowNull.
        /// </summary>
        public virtual Converter allocateConverter(Configuration config, bool allowNull)
        {
            ItemType source = getBaseExpression().getItemType().getAtomizedItemType();
            // A non-atomic source or xs:anyAtomicType does not fix the input type, so the
            // converter is left to be chosen per item.
            if (!(source is AtomicType at) || at.Equals(BuiltInAtomicType.ANY_ATOMIC))
            {
                return null;
            }
            Converter c = config.getConversionRules().getConverter(at, requiredItemType);
            // With allowNull, no converter is fixed and each item is looked up at run time. The
            // XPTY0004 is then raised only when an item is actually converted, and an empty input
            // raises nothing.
            if (c == null && !allowNull)
            {
                throw new XPathException("Cannot convert " + at.getDisplayName() + " to " + requiredItemType.getDisplayName(), "XPTY0004", getLocation()).asTypeError();
            }
            return c;
        }

        protected override OperandRole getOperandRole() => OperandRole.ATOMIC_SEQUENCE;

        public override string getExpressionName() => "convert";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("to", requiredItemType.getEQName())}, ("arg", getBaseExpression()));

        public override ItemType getItemType() => requiredItemType;

        protected internal override int computeSpecialProperties() => StaticProperty.NOT_UNTYPED_ATOMIC;

        public override int getImplementationMethod() => EVALUATE_METHOD | ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            // Items are converted lazily, so a conversion error surfaces only when that item is
            // reached.
            return new ItemMappingIterator(getBaseExpression().iterate(context), ItemMapper.of(item => convertItem((AtomicValue)item, context)));
        }

        public override Item evaluateItem(XPathContext context)
        {
            Item item = getBaseExpression().evaluateItem(context);
            // An empty input gives an empty result without any conversion.
            return item == null ? null : convertItem((AtomicValue)item, context);
        }

        protected virtual AtomicValue convertItem(AtomicValue item, XPathContext context)
        {
            // A statically chosen converter takes precedence. Otherwise the converter comes from
            // each item's own dynamic type, which may differ from item to item.
            Converter c = converter ?? context.getConfiguration().getConversionRules().getConverter(item.getItemType(), requiredItemType);
            if (c == null)
            {
                throw new XPathException("Cannot convert " + item.getItemType().getDisplayName() + " to " + requiredItemType.getDisplayName(), "XPTY0004", getLocation()).asTypeError();
            }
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
            AtomicSequenceConverter a = new AtomicSequenceConverter(getBaseExpression().copy(rebindings), requiredItemType);
            // The copy shares the converter chosen for the original.
            a.converter = converter;
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }

        /// <summary>
        /// Equality also needs the same target type, so one operand converted to two different
        /// types gives two distinct expressions.
        /// </summary>
        public override bool Equals(object other) => base.Equals(other) && ((AtomicSequenceConverter)other).requiredItemType.Equals(requiredItemType);

        /// <summary>
        /// The target type is included so the hash agrees with Equals.
        /// </summary>
        protected internal override int computeHashCode() => base.computeHashCode() ^ requiredItemType.GetHashCode();

        /// <summary>Converts one atomic value with a given converter, for a pipeline that maps items one by one.</summary>
        public sealed class AtomicSequenceMappingFunction : ItemMappingFunction
        {
            private Converter converter;

            public void setConverter(Converter converter)
            {
                this.converter = converter;
            }

            /// <summary>
            /// setConverter must have been called first; the item is assumed to be atomic.
            /// </summary>
            public Item mapItem(Item item) => converter.convert((AtomicValue)item).asAtomic();
        }
    }
}
