namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:number($value?): the value cast to xs:double, or NaN if it is empty or cannot be cast.
    /// With no argument it applies to the atomized context item.
    /// </summary>
    public class Number_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item item = arguments.Length > 0 ? arguments[0].head() : context.getContextItem();
            if (arguments.Length == 0 && item == null)
            {
                throw new XPathException("The context item for number() is absent", "XPDY0002", context);
            }
            return toNumber(item == null ? null : (AtomicValue)item.atomize().head(), context.getConfiguration());
        }

        /// <summary>The value as xs:double by the casting rules; NaN for null or a value that cannot be cast.</summary>
        public static DoubleValue toNumber(AtomicValue value, Configuration config)
        {
            if (value == null)
            {
                return DoubleValue.NaN;
            }
            try
            {
                return (DoubleValue)Converter.convert(value, BuiltInAtomicType.DOUBLE, config.getConversionRules());
            }
            catch (XPathException)
            {
                return DoubleValue.NaN;
            }
        }
    }
}
