namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A value comparison (eq ne lt gt le ge). Each operand is atomized to at most one value, with
    /// untypedAtomic taken as xs:string; an empty operand gives the result-when-empty (by default
    /// the empty sequence); values of incomparable types are XPTY0004.
    /// </summary>
    public sealed class ValueComparison : BinaryExpression, ComparisonExpression
    {
        /// <summary>The language version whose rules the default comparer applies.</summary>
        internal const int LANGUAGE_VERSION = 31;

        private AtomicComparer comparer;
        private BooleanValue resultWhenEmpty;

        public ValueComparison(Expression p0, OperatorSymbol op, Expression p1) : base(p0, op, p1)
        {
        }

        public override string getExpressionName() => "valueComparison";

        public OperatorSymbol getSingletonOperator() => @operator;

        /// <summary>The comparer set, else the one evaluation uses without it (codepoint collation, timezone supplied by provideContext).</summary>
        public AtomicComparer getAtomicComparer() => comparer ?? new GenericAtomicComparer(null, LANGUAGE_VERSION, null);

        public void setAtomicComparer(AtomicComparer comparer)
        {
            this.comparer = comparer;
        }

        public StringCollator getStringCollator() => comparer?.getCollator();

        public bool convertsUntypedToOther() => false;

        /// <summary>The result when an operand is empty: null (the empty sequence), or a fixed boolean.</summary>
        public BooleanValue getResultWhenEmpty() => resultWhenEmpty;

        /// <summary>Type-checks the operands and makes their atomization explicit.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            comparer ??= makeDefaultComparer(getRetainedStaticContext());
            foreach (Operand o in operands())
            {
                o.setChildExpression(Atomizer.makeAtomizer(o.getChildExpression(), null));
            }
            return this;
        }

        /// <summary>After optimizing the operands, the optimizer may rewrite the comparison (constant operands, count(), string-length()...).</summary>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            return visitor.obtainOptimizer().optimizeValueComparison(this, visitor, contextInfo);
        }

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        protected internal override int computeCardinality()
        {
            return resultWhenEmpty != null || !Cardinality.allowsZero(getLhsExpression().getCardinality()) && !Cardinality.allowsZero(getRhsExpression().getCardinality())
                ? StaticProperty.EXACTLY_ONE : StaticProperty.ALLOWS_ZERO_OR_ONE;
        }

        public override int getImplementationMethod() => EVALUATE_METHOD;

        /// <summary>
        /// Compare two atomic values with an operator FEQ..FGE. NaN equals nothing; ordering a type
        /// that has no order, or comparing incomparable types, is XPTY0004. checkTypes asks for the
        /// comparability check even where the comparer would tolerate the pair.
        /// </summary>
        public static bool compare(AtomicValue v0, OperatorSymbol op, AtomicValue v1, AtomicComparer comparer, bool checkTypes)
        {
            bool equality = op == OperatorSymbol.FEQ || op == OperatorSymbol.FNE;
            if (checkTypes && !comparable(v0, v1, equality))
            {
                throw new XPathException("Cannot compare " + v0.getItemType().getDisplayName() + " to " + v1.getItemType().getDisplayName(), "XPTY0004").asTypeError();
            }
            if (v0 is NumericValue n0 && n0.isNaN() || v1 is NumericValue n1 && n1.isNaN())
            {
                if (!(v0 is NumericValue && v1 is NumericValue))
                {
                    throw new XPathException("Cannot compare " + v0.getItemType().getDisplayName() + " to " + v1.getItemType().getDisplayName(), "XPTY0004").asTypeError();
                }
                return op == OperatorSymbol.FNE;
            }
            switch (op)
            {
                case OperatorSymbol.FEQ: return comparer.comparesEqual(v0, v1);
                case OperatorSymbol.FNE: return !comparer.comparesEqual(v0, v1);
            }
            if (!comparable(v0, v1, false))
            {
                throw new XPathException("Values of type " + v0.getItemType().getDisplayName() + " and " + v1.getItemType().getDisplayName() + " are not ordered", "XPTY0004").asTypeError();
            }
            int c = comparer.compareAtomicValues(v0, v1);
            switch (op)
            {
                case OperatorSymbol.FLT: return c < 0;
                case OperatorSymbol.FLE: return c <= 0;
                case OperatorSymbol.FGT: return c > 0;
                case OperatorSymbol.FGE: return c >= 0;
                default: throw new XPathException("Not a value comparison operator: " + op);
            }
        }

        /// <summary>A comparer for the default collation of the static context; null for the codepoint collation.</summary>
        internal static AtomicComparer makeDefaultComparer(RetainedStaticContext rsc)
        {
            string uri = rsc?.getDefaultCollationName();
            return uri == null || uri == NamespaceConstant.CODEPOINT_COLLATION_URI ? null : new GenericAtomicComparer(
                rsc.getConfiguration().getCollation(uri) ?? throw new XPathException("Unknown collation " + uri, "FOCH0002"), LANGUAGE_VERSION, null);
        }

        /// <summary>Whether values of these two types can be compared (for ordering if !equality).</summary>
        internal static bool comparable(AtomicValue v0, AtomicValue v1, bool equality)
        {
            if (v0 is NumericValue && v1 is NumericValue || v0 is StringValue && v1 is StringValue)
            {
                return true;
            }
            if (v0 is DurationValue && v1 is DurationValue)
            {
                return equality || v0 is DayTimeDurationValue && v1 is DayTimeDurationValue || v0 is YearMonthDurationValue && v1 is YearMonthDurationValue;
            }
            return v0.getPrimitiveType().Equals(v1.getPrimitiveType()) && (equality || v0.getPrimitiveType().isOrdered(false));
        }

        public override Item evaluateItem(XPathContext context)
        {
            AtomicValue v0 = operandValue(getLhsExpression(), context);
            if (v0 == null)
            {
                return resultWhenEmpty;
            }
            AtomicValue v1 = operandValue(getRhsExpression(), context);
            if (v1 == null)
            {
                return resultWhenEmpty;
            }
            try
            {
                return BooleanValue.get(compare(v0, @operator, v1, comparer?.provideContext(context) ?? new GenericAtomicComparer(null, LANGUAGE_VERSION, context), true));
            }
            catch (XPathException e)
            {
                throw e.maybeWithLocation(getLocation());
            }
        }

        public override bool effectiveBooleanValue(XPathContext context)
        {
            Item b = evaluateItem(context);
            return b != null && ((BooleanValue)b).getBooleanValue();
        }

        private AtomicValue operandValue(Expression operand, XPathContext context)
        {
            AtomicValue v = Atomizer.atomizeSingle(operand, this, "a value comparison", context);
            return v != null && v.isUntypedAtomic() ? new StringValue(v.getUnicodeStringValue()) : v;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ValueComparison v = new ValueComparison(getLhsExpression().copy(rebindings), @operator, getRhsExpression().copy(rebindings));
            v.comparer = comparer;
            v.resultWhenEmpty = resultWhenEmpty;
            ExpressionTool.copyLocationInfo(this, v);
            v.setRetainedStaticContext(getRetainedStaticContext());
            return v;
        }
    }
}
