namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>Unary minus: negates a number or a duration; untypedAtomic is taken as xs:double, an empty operand gives empty.</summary>
    public sealed class NegateExpression : UnaryExpression
    {
        public NegateExpression(Expression p0) : base(p0)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.SINGLE_ATOMIC;

        public override string getExpressionName() => "minus";

        public override ItemType getItemType()
        {
            ItemType t = getBaseExpression().getItemType().getAtomizedItemType();
            // This matches the run-time conversion of untypedAtomic to xs:double in evaluateItem.
            return t.Equals(BuiltInAtomicType.UNTYPED_ATOMIC) ? BuiltInAtomicType.DOUBLE : t;
        }

        protected internal override int computeSpecialProperties() => 0;

        /// <summary>After optimizing the operand, a negated numeric literal becomes a literal.</summary>
        public override Expression optimize(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            // Only numeric literals are folded. A duration literal is still negated at run time.
            return getBaseExpression() is Literal lit && lit.getGroundedValue() is NumericValue n ? Literal.makeLiteral(n.negate(), this) : this;
        }

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context)
        {
            AtomicValue v = Atomizer.atomizeSingle(getBaseExpression(), this, "unary minus", context);
            // An untyped operand is converted to xs:double before dispatch, so untyped "3" gives
            // the double -3.
            if (v != null && v.isUntypedAtomic())
            {
                v = Converter.convert(v, BuiltInAtomicType.DOUBLE, context.getConfiguration().getConversionRules());
            }
            switch (v)
            {
                // A null here means the operand was empty, so the result is empty.
                case null: return null;
                case NumericValue n: return n.negate();
                case DayTimeDurationValue d: return d.negate();
                case YearMonthDurationValue y: return y.negate();
                default:
                    // Any other atomic type, for example xs:string or xs:date, is XPTY0004.
                    throw new XPathException("Unary minus is not defined for " + v.getItemType().getDisplayName(), "XPTY0004", getLocation()).asTypeError();
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            NegateExpression n = new NegateExpression(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }
    }
}
