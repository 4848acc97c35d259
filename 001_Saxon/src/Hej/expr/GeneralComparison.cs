namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A general comparison (= != &lt; &gt; &lt;= &gt;=): true if some pair of atomic values, one
    /// from each atomized operand, satisfies the corresponding value comparison, after an
    /// untypedAtomic value is converted to xs:double (against a number), xs:string (against
    /// untypedAtomic or a string), the duration subtype or else the primitive type of the other value.
    /// </summary>
    public abstract class GeneralComparison : BinaryExpression, ComparisonExpression
    {
        public const int ONE_TO_ONE = 0;
        public const int MANY_TO_ONE = 1;
        public const int MANY_TO_MANY = 2;

        protected OperatorSymbol singletonOperator;
        protected AtomicComparer comparer;
        protected bool runtimeCheckNeeded = true;
        protected int comparisonCardinality = MANY_TO_MANY;

        protected GeneralComparison(Expression p0, OperatorSymbol op, Expression p1) : base(p0, op, p1)
        {
            singletonOperator = getCorrespondingSingletonOperator(op);
        }

        protected override OperandRole getOperandRole(int arg) => OperandRole.ATOMIC_SEQUENCE;

        /// <summary>The value comparison operator (FEQ...) that corresponds to a general comparison operator (EQUALS...).</summary>
        public static OperatorSymbol getCorrespondingSingletonOperator(OperatorSymbol op)
        {
            switch (op)
            {
                case OperatorSymbol.EQUALS: return OperatorSymbol.FEQ;
                case OperatorSymbol.NE: return OperatorSymbol.FNE;
                case OperatorSymbol.LT: return OperatorSymbol.FLT;
                case OperatorSymbol.GT: return OperatorSymbol.FGT;
                case OperatorSymbol.LE: return OperatorSymbol.FLE;
                case OperatorSymbol.GE: return OperatorSymbol.FGE;
                default: return op;
            }
        }

        public override string getExpressionName() => "GeneralComparison";

        /// <summary>A short name identifying the kind of general comparison in an exported plan.</summary>
        protected internal virtual string tag() => "GC";

        public OperatorSymbol getSingletonOperator() => singletonOperator;

        public AtomicComparer getAtomicComparer() => comparer;

        public void setAtomicComparer(AtomicComparer comparer)
        {
            this.comparer = comparer;
        }

        public StringCollator getStringCollator() => comparer?.getCollator();

        public bool convertsUntypedToOther() => true;

        /// <summary>ONE_TO_ONE, MANY_TO_ONE or MANY_TO_MANY, as far as the operand cardinalities are known.</summary>
        public int getComparisonCardinality() => comparisonCardinality;

        /// <summary>True unless the operand types are known to be comparable.</summary>
        public bool needsRuntimeCheck() => runtimeCheckNeeded;

        /// <summary>The same comparison with the operands swapped and the operator inverted.</summary>
        protected internal abstract GeneralComparison getInverseComparison();

        /// <summary>Type-checks the operands and records the comparison cardinality, putting a multi-valued operand first.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            bool many0 = Cardinality.allowsMany(getLhsExpression().getCardinality());
            bool many1 = Cardinality.allowsMany(getRhsExpression().getCardinality());
            if (many1 && !many0)
            {
                GeneralComparison inverse = getInverseComparison();
                ExpressionTool.copyLocationInfo(this, inverse);
                inverse.comparer = comparer;
                inverse.runtimeCheckNeeded = runtimeCheckNeeded;
                inverse.comparisonCardinality = MANY_TO_ONE;
                return inverse;
            }
            comparisonCardinality = many0 && many1 ? MANY_TO_MANY : many0 ? MANY_TO_ONE : ONE_TO_ONE;
            return this;
        }

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context) => BooleanValue.get(effectiveBooleanValue(context));

        public override bool effectiveBooleanValue(XPathContext context)
        {
            AtomicComparer c = comparer ?? new GenericAtomicComparer(null, ValueComparison.LANGUAGE_VERSION, context);
            List<AtomicValue> rhs = null;
            SequenceIterator left = new Atomizer(getLhsExpression(), null).iterate(context);
            Item a;
            while ((a = left.next()) != null)
            {
                if (rhs == null)
                {
                    rhs = new List<AtomicValue>();
                    SequenceIterator right = new Atomizer(getRhsExpression(), null).iterate(context);
                    Item b;
                    while ((b = right.next()) != null)
                    {
                        rhs.Add((AtomicValue)b);
                    }
                }
                foreach (AtomicValue b in rhs)
                {
                    try
                    {
                        if (compare((AtomicValue)a, singletonOperator, b, c, runtimeCheckNeeded, context, getRetainedStaticContext()))
                        {
                            left.close();
                            return true;
                        }
                    }
                    catch (XPathException e)
                    {
                        throw e.maybeWithLocation(getLocation());
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compare two atomic values as one pair of a general comparison, with operator FEQ..FGE,
        /// after converting an untypedAtomic value as the general comparison rules require.
        /// </summary>
        public static bool compare(AtomicValue a0, OperatorSymbol op, AtomicValue a1, AtomicComparer comparer, bool checkTypes,
            XPathContext context, RetainedStaticContext nsResolver)
        {
            ConversionRules rules = context == null ? ConversionRules.DEFAULT : context.getConfiguration().getConversionRules();
            bool u0 = a0.isUntypedAtomic(), u1 = a1.isUntypedAtomic();
            if (u0 && !u1)
            {
                a0 = convertUntyped(a0, a1, rules);
            }
            else if (u1 && !u0)
            {
                a1 = convertUntyped(a1, a0, rules);
            }
            return ValueComparison.compare(a0, op, a1, comparer, checkTypes);
        }

        private static AtomicValue convertUntyped(AtomicValue untyped, AtomicValue other, ConversionRules rules)
        {
            if (other is NumericValue)
            {
                return Converter.convert(untyped, BuiltInAtomicType.DOUBLE, rules);
            }
            if (other is StringValue)
            {
                return untyped;
            }
            BuiltInAtomicType target = other is DayTimeDurationValue ? BuiltInAtomicType.DAY_TIME_DURATION
                : other is YearMonthDurationValue ? BuiltInAtomicType.YEAR_MONTH_DURATION : other.getPrimitiveType();
            return Converter.convert(untyped, target, rules);
        }
    }
}
