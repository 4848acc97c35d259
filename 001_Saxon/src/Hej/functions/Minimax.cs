namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:min and fn:max: untypedAtomic values are taken as xs:double, numbers are promoted to their
    /// common type and anyURI to string; a NaN makes the result NaN; values that are not of one
    /// ordered type are an error (FORG0006). Strings are compared by the function's collation.
    /// </summary>
    public abstract class Minimax : CollatingFunctionFixed
    {
        /// <summary>fn:min and fn:max do not skip NaN values.</summary>
        public bool isIgnoreNaN() => false;

        /// <summary>The comparer for the function's collation and the context's implicit timezone.</summary>
        public AtomicComparer getAtomicComparer(XPathContext context)
        {
            return new GenericAtomicComparer(getStringCollator(), ValueComparison.LANGUAGE_VERSION, context);
        }

        protected abstract bool isMax();

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            AtomicComparer comparer = getAtomicComparer(context);
            AtomicValue best = null;
            string kind = null;
            bool foundDouble = false, foundFloat = false, foundDecimal = false, foundString = false, foundNaN = false;
            SequenceIterator iter = arguments[0].iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                AtomicValue v = (AtomicValue)item;
                if (v.isUntypedAtomic())
                {
                    // untypedAtomic values are converted to xs:double before classification, so
                    // they group with numbers.
                    v = Converter.convert(v, BuiltInAtomicType.DOUBLE, context.getConfiguration().getConversionRules());
                }
                // All numeric types share one kind, and anyURI (a StringValue) groups with
                // strings. Each duration type is its own kind, and other ordered primitives are
                // keyed by type name. Unordered types map to null.
                string k = v is NumericValue ? "numeric" : v is StringValue ? "string" : v is DayTimeDurationValue ? "dayTimeDuration"
                    : v is YearMonthDurationValue ? "yearMonthDuration" : v.getPrimitiveType().isOrdered(false) ? v.getPrimitiveType().getDisplayName() : null;
                // The error comes at the first unordered value or the first kind that differs from
                // earlier ones. For example, (1, 'a') raises FORG0006.
                if (k == null || kind != null && k != kind)
                {
                    throw new XPathException("Cannot compute " + getFunctionName().getLocalPart() + "() of " +
                        (k == null ? "values of the unordered type " + v.getItemType().getDisplayName() : "values of incomparable types"), "FORG0006", context).asTypeError();
                }
                kind = k;
                foundDouble |= v is DoubleValue;
                foundFloat |= v is FloatValue;
                // Integers are not counted as decimals, so an all-integer input stays integer.
                foundDecimal |= v is DecimalValue && !(v is IntegerValue);
                foundString |= v is StringValue && !(v is AnyURIValue);
                if (v.isNaN())
                {
                    // NaN never becomes best but decides the result type at the end.
                    foundNaN = true;
                }
                else if (best == null || (isMax() ? comparer.compareAtomicValues(v, best) > 0 : comparer.compareAtomicValues(v, best) < 0))
                {
                    best = v;
                }
            }
            if (foundNaN)
            {
                // NaN arises only from float or double. The result is a double if any double was
                // seen, otherwise a float.
                return foundDouble ? DoubleValue.NaN : (AtomicValue)new FloatValue(float.NaN);
            }
            // The winner is promoted to the widest numeric type seen (double, then float, then
            // decimal). For example, max((3, 2.5e0)) gives 3.0e0 and min((1, 2.5)) gives decimal
            // 1.
            if (best is NumericValue n)
            {
                if (foundDouble && !(n is DoubleValue))
                {
                    return new DoubleValue(n.getDoubleValue());
                }
                if (!foundDouble && foundFloat && !(n is FloatValue))
                {
                    return new FloatValue(n.getFloatValue());
                }
                if (foundDecimal && n is IntegerValue)
                {
                    return new BigDecimalValue(n.getDecimalValue());
                }
            }
            // An anyURI winner becomes a string when the input also held strings. Empty input
            // gives the empty sequence.
            return best is AnyURIValue && foundString ? new StringValue(best.getUnicodeStringValue()) : SequenceTool.itemOrEmpty(best);
        }

        public override string getStreamerName() => "Minimax";

        /// <summary>fn:min.</summary>
        public class Min : Minimax
        {
            protected override bool isMax() => false;
        }

        /// <summary>fn:max.</summary>
        public class Max : Minimax
        {
            protected override bool isMax() => true;
        }
    }
}
