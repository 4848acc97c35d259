namespace Saxon.Hej.type
{
    using Saxon.Hej.value;

    /// <summary>
    /// The rules that govern conversions between atomic values (casting, and validating strings
    /// against simple types) that may vary between configurations, and the choice of converter
    /// for each pair of source and target types.
    /// </summary>
    public class ConversionRules
    {
        /// <summary>The rules of XSD 1.1 and XPath 3.1, which apply when no configuration supplies others.</summary>
        public static readonly ConversionRules DEFAULT = new ConversionRules();

        private StringToDouble stringToDouble = StringToDouble11.getInstance();

        public StringToDouble getStringToDoubleConverter() => stringToDouble;

        public void copyTo(ConversionRules target)
        {
            target.stringToDouble = stringToDouble;
        }

        /// <summary>
        /// The converter from values of one atomic type to another, or null if casting between
        /// them is never allowed.
        /// </summary>
        public Converter getConverter(AtomicType source, AtomicType target)
        {
            if (source == target)
            {
                return Converter.IdentityConverter.INSTANCE;
            }
            if ((target == BuiltInAtomicType.DAY_TIME_DURATION || target == BuiltInAtomicType.YEAR_MONTH_DURATION) &&
                primitiveOf(source) == BuiltInAtomicType.DURATION)
            {
                return new Converter.DurationConverter((BuiltInAtomicType)target);
            }
            if (!(target is BuiltInAtomicType bt) || !bt.isPrimitiveType())
            {
                SimpleType t = target;
                while (!(t is BuiltInAtomicType b && b.isPrimitiveType()))
                {
                    t = (SimpleType)t.getBaseType();
                }
                Converter first = getConverter(source, (AtomicType)t);
                return first == null ? null : new Converter.TwoPhaseConverter(first, new Converter.DownCastingConverter(target, this));
            }
            BuiltInAtomicType from = primitiveOf(source);
            if (from == bt)
            {
                return new Converter.UpCastingConverter(bt);
            }
            if (from == BuiltInAtomicType.STRING || from == BuiltInAtomicType.UNTYPED_ATOMIC)
            {
                return bt.isNamespaceSensitive() && from == BuiltInAtomicType.UNTYPED_ATOMIC ? null : bt.getStringConverter(this);
            }
            if (bt == BuiltInAtomicType.STRING || bt == BuiltInAtomicType.UNTYPED_ATOMIC)
            {
                return new Converter.ToStringConverter(bt);
            }
            return Converter.getPrimitiveConverter(from, bt, this);
        }

        private static BuiltInAtomicType primitiveOf(AtomicType type)
        {
            SchemaType t = type;
            while (!(t is BuiltInAtomicType b && b.isPrimitiveType()))
            {
                t = t.getBaseType();
            }
            return (BuiltInAtomicType)t;
        }
    }
}
