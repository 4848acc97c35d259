namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.elab;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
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
        public override string getStreamerName() => "GeneralComparison";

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

        /// <summary>The comparer set, else the one evaluation uses without it (codepoint collation, timezone supplied by provideContext).</summary>
        public AtomicComparer getAtomicComparer() => comparer ?? new GenericAtomicComparer(null, ValueComparison.LANGUAGE_VERSION, null);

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

        public void setComparisonCardinality(int card)
        {
            comparisonCardinality = card;
        }

        public void setNeedsRuntimeCheck(bool needed)
        {
            runtimeCheckNeeded = needed;
        }

        /// <summary>The same comparison with the operands swapped and the operator inverted.</summary>
        protected internal abstract GeneralComparison getInverseComparison();

        /// <summary>
        /// Type-checks the operands, makes their atomization explicit (except in 1.0 mode, where a boolean operand
        /// compares with the other one's effective boolean value) and records the comparison cardinality, putting a
        /// multi-valued operand first.
        /// </summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            comparer ??= ValueComparison.makeDefaultComparer(getRetainedStaticContext());
            if (!(this is GeneralComparison10))
            {
                foreach (Operand o in operands())
                {
                    o.setChildExpression(Atomizer.makeAtomizer(o.getChildExpression(), null));
                }
            }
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

        /// <summary>After optimizing the operands, the optimizer may rewrite the comparison (as a lookup of a constant sequence...).</summary>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            return visitor.obtainOptimizer().optimizeGeneralComparison(visitor, this, this is GeneralComparison10, contextInfo);
        }

        public override ItemType getItemType() => BuiltInAtomicType.BOOLEAN;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override int getImplementationMethod() => EVALUATE_METHOD;

        public override Item evaluateItem(XPathContext context) => BooleanValue.get(effectiveBooleanValue(context));

        public override bool effectiveBooleanValue(XPathContext context) => makeElaborator().elaborateForBoolean()(context);

        public override Elaborator getElaborator() => new GeneralComparisonElaborator();

        /// <summary>
        /// Elaborates a general comparison into an evaluator that atomizes both operands and tests
        /// the pairs existentially; subclasses may substitute a faster many-to-many strategy.
        /// </summary>
        public class GeneralComparisonElaborator : BooleanElaborator
        {
            public override BooleanEvaluator elaborateForBoolean()
            {
                GeneralComparison gc = (GeneralComparison)getExpression();
                PullEvaluator lhs = gc.getLhsExpression().makeElaborator().elaborateForPull();
                PullEvaluator rhs = gc.getRhsExpression().makeElaborator().elaborateForPull();
                OperatorSymbol op = gc.singletonOperator;
                bool check = gc.runtimeCheckNeeded;
                RetainedStaticContext rsc = gc.getRetainedStaticContext();
                Location loc = gc.getLocation();
                return context =>
                {
                    AtomicComparer c = gc.comparer?.provideContext(context) ?? new GenericAtomicComparer(null, ValueComparison.LANGUAGE_VERSION, context);
                    try
                    {
                        return evaluateManyToMany(new MappingIterator(lhs(context), ATOMIZE), new MappingIterator(rhs(context), ATOMIZE),
                            op, c, check, rsc, loc, context);
                    }
                    catch (XPathException e)
                    {
                        throw e.maybeWithLocation(loc);
                    }
                };
            }

            /// <summary>
            /// True if some pair of atomic values, one from each sequence, satisfies the singleton
            /// operator. The right sequence is read only once the left one proves non-empty.
            /// </summary>
            public virtual bool evaluateManyToMany(SequenceIterator lhsIter, SequenceIterator rhsIter, OperatorSymbol singletonOperator,
                AtomicComparer comparer, bool runTimeCheckNeeded, RetainedStaticContext staticContext, Location loc, XPathContext context)
            {
                List<AtomicValue> rhsValues = null;
                Item a;
                while ((a = lhsIter.next()) != null)
                {
                    if (rhsValues == null)
                    {
                        rhsValues = new List<AtomicValue>();
                        for (Item b; (b = rhsIter.next()) != null;)
                        {
                            rhsValues.Add((AtomicValue)b);
                        }
                    }
                    foreach (AtomicValue b in rhsValues)
                    {
                        if (compare((AtomicValue)a, singletonOperator, b, comparer, runTimeCheckNeeded, context, staticContext))
                        {
                            lhsIter.close();
                            return true;
                        }
                    }
                }
                rhsIter.close();
                return false;
            }

            private static readonly MappingFunction ATOMIZE = new AtomizingFunction();

            private sealed class AtomizingFunction : MappingFunction
            {
                public SequenceIterator map(Item item) => item is AtomicValue ? SingletonIterator.makeIterator(item) : item.atomize().iterate();
            }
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

        internal static AtomicValue convertUntyped(AtomicValue untyped, AtomicValue other, ConversionRules rules)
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
