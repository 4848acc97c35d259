namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The common part of "cast as" and "castable as": the operand is atomized, must give at most
    /// one value (none only if the target type ends in "?"), and is converted by the casting rules.
    /// </summary>
    public abstract class CastingExpression : UnaryExpression
    {
        private readonly AtomicType targetType;
        private readonly bool allowEmpty;

        protected CastingExpression(Expression source, AtomicType target, bool allowEmpty) : base(source)
        {
            targetType = target;
            this.allowEmpty = allowEmpty;
        }

        public AtomicType getTargetType() => targetType;

        public bool allowsEmpty() => allowEmpty;

        protected override OperandRole getOperandRole() => OperandRole.SINGLE_ATOMIC;

        protected internal override int computeSpecialProperties() => StaticProperty.NOT_UNTYPED_ATOMIC;

        /// <summary>
        /// The atomized operand: null when empty; XPTY0004 for more than one value, or for none
        /// where the target does not allow empty.
        /// </summary>
        protected AtomicValue atomizedOperand(XPathContext context)
        {
            AtomicValue result = Atomizer.atomizeSingle(getBaseExpression(), this, "a cast", context);
            if (result == null && !allowEmpty)
            {
                throw new XPathException("Cannot cast an empty sequence to " + targetType.getDisplayName(), "XPTY0004", getLocation()).asTypeError();
            }
            return result;
        }

        /// <summary>The converter from a value's type to the target type; XPTY0004 if that cast is never allowed.</summary>
        protected Converter converterFor(AtomicValue value, XPathContext context)
        {
            if (targetType.isAbstract())
            {
                throw new XPathException("Cannot cast to the abstract type " + targetType.getDisplayName(), "XPST0080", getLocation()).asStaticError();
            }
            Converter c = context.getConfiguration().getConversionRules().getConverter(value.getItemType(), targetType);
            if (c == null)
            {
                throw new XPathException("Casting from " + value.getItemType().getDisplayName() + " to " + targetType.getDisplayName() + " is not allowed",
                    "XPTY0004", getLocation()).asTypeError();
            }
            // a string cast to xs:QName or xs:NOTATION resolves its prefix with the static namespaces
            return c is StringConverter sc && getRetainedStaticContext() != null ? sc.setNamespaceResolver(getRetainedStaticContext()) : c;
        }

        public override bool Equals(object other) => base.Equals(other) && ((CastingExpression)other).targetType.Equals(targetType)
            && ((CastingExpression)other).allowEmpty == allowEmpty;

        protected internal override int computeHashCode() => base.computeHashCode() ^ targetType.GetHashCode();
    }
}
