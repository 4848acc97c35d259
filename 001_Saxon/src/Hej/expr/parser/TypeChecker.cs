namespace Saxon.Hej.expr.parser
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// Static type checking of an expression against the sequence type its context requires: a type error at
    /// compile time when no value of the expression can fit, the expression unchanged when every value fits,
    /// and otherwise the expression wrapped in run-time item and cardinality checks. For atomic and function
    /// types the coercion rules apply: atomization, casting of untyped values, numeric and URI promotion.
    /// </summary>
    public class TypeChecker
    {
        private readonly bool backwardsCompatible;

        /// <summary>A checker that, if <paramref name="backwardsCompatible"/>, first converts a function argument by the XPath 1.0 compatibility-mode rules.</summary>
        public TypeChecker(bool backwardsCompatible = false)
        {
            this.backwardsCompatible = backwardsCompatible;
        }

        public virtual Expression staticTypeCheck(Expression supplied, SequenceType req, Supplier<RoleDiagnostic> role, ExpressionVisitor visitor)
        {
            ItemType reqItemType = req.getPrimaryType();
            int reqCard = req.getCardinality();
            if (backwardsCompatible && !Cardinality.allowsMany(reqCard))
            {
                // Where one item is expected, only the first counts: string() of it for xs:string, number() for xs:double
                expr.RetainedStaticContext rsc = supplied.getRetainedStaticContext();
                supplied = Cardinality.allowsMany(supplied.getCardinality()) ? FirstItemExpression.makeFirstItemExpression(supplied) : supplied;
                string conversion = reqItemType == BuiltInAtomicType.STRING ? "string" : reqItemType == BuiltInAtomicType.DOUBLE ? "number" : null;
                supplied = conversion == null ? supplied : functions.SystemFunction.makeCall(conversion, rsc, supplied);
            }
            if (reqItemType is AnyItemType && reqCard == StaticProperty.ALLOWS_ZERO_OR_MORE)
            {
                return supplied;
            }
            TypeHierarchy th = visitor.getConfiguration().getTypeHierarchy();
            ItemType suppliedItemType = supplied.getItemType();
            int suppliedCard = supplied.getCardinality();
            Affinity rel = th.relationship(suppliedItemType, reqItemType);
            bool itemsFit = rel == Affinity.SAME_TYPE || rel == Affinity.SUBSUMED_BY;
            if ((reqCard & suppliedCard) == 0)
            {
                throw staticError(Cardinality.allowsZero(suppliedCard) ? 0 : reqCard == StaticProperty.EMPTY ? 1 : 2, role(), supplied);
            }
            if (!itemsFit && reqItemType == type.gnode.AnyGNodeType.getInstance() && !(suppliedItemType is AtomicType))
            {
                return CardinalityChecker.makeCardinalityChecker(new type.coercion.GNodeSequenceConverter(supplied, role), reqCard, role);
            }
            if (!itemsFit && (reqItemType.isPlainType() || reqItemType is SpecificFunctionType))
            {
                if (rel == Affinity.DISJOINT && suppliedItemType is AtomicType from && !mayConvert(from, reqItemType, th)
                    && (!Cardinality.allowsZero(suppliedCard) || !Cardinality.allowsZero(reqCard)))
                {
                    throw itemTypeError(role(), reqItemType, suppliedItemType, supplied);
                }
                Expression coercer = reqItemType is SpecificFunctionType ft ? new FunctionSequenceCoercer(supplied, ft, role)
                    : new SequenceCoercer(supplied, req, type.coercion.CoercionPlan.forItemType(reqItemType, visitor.getStaticContext()?.getXPathVersion() ?? 31), role);
                return CardinalityChecker.makeCardinalityChecker(coercer, reqCard, role);
            }
            if (rel == Affinity.DISJOINT)
            {
                if (!Cardinality.allowsZero(suppliedCard) || !Cardinality.allowsZero(reqCard))
                {
                    throw itemTypeError(role(), reqItemType, suppliedItemType, supplied);
                }
                return CardinalityChecker.makeCardinalityChecker(supplied, StaticProperty.EMPTY, role);
            }
            Expression result = itemsFit ? supplied : new ItemChecker(supplied, reqItemType, role);
            return CardinalityChecker.makeCardinalityChecker(result, reqCard, role);
        }

        /// <summary>True if an atomic value of the type may be coerced to the required type: it is untyped or of unknown type, or it may be promoted.</summary>
        private static bool mayConvert(AtomicType from, ItemType to, TypeHierarchy th)
        {
            bool numeric = th.isSubType(from, BuiltInAtomicType.DECIMAL) || th.isSubType(from, BuiltInAtomicType.FLOAT);
            return from == BuiltInAtomicType.UNTYPED_ATOMIC || from == BuiltInAtomicType.ANY_ATOMIC
                || (numeric && (to == BuiltInAtomicType.DOUBLE || to == BuiltInAtomicType.FLOAT))
                || (to == BuiltInAtomicType.STRING && th.isSubType(from, BuiltInAtomicType.ANY_URI));
        }

        /// <summary>The static type error for a supplied item type that the required one excludes.</summary>
        private static XPathException itemTypeError(RoleDiagnostic r, ItemType required, ItemType suppliedType, Expression supplied)
        {
            XPathException err = new XPathException(r.composeErrorMessage(required, suppliedType), r.getErrorCode(), supplied.getLocation());
            err.setIsTypeError(true);
            err.setIsStaticError(true);
            return err;
        }

        /// <summary>The static error for a supplied cardinality that no allowed length meets: empty (0), non-empty (1), or more than one (2).</summary>
        private static XPathException staticError(int kind, RoleDiagnostic r, Expression supplied)
        {
            string message = kind == 0 ? "An empty sequence is not allowed as the " + r.getMessage()
                : kind == 1 ? "The only value allowed for the " + r.getMessage() + " is an empty sequence"
                : "A sequence of more than one item is not allowed as the " + r.getMessage();
            XPathException err = new XPathException(message, r.getErrorCode(), supplied.getLocation());
            err.setIsTypeError(true);
            err.setIsStaticError(true);
            return err;
        }
    }
}
