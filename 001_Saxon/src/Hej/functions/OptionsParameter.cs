namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The options a function accepts in an options-map argument: for each option name its required
    /// type and, optionally, the value to use when it is absent.
    /// </summary>
    public class OptionsParameter
    {
        private readonly Dictionary<string, SequenceType> allowed = new Dictionary<string, SequenceType>();
        private readonly Dictionary<string, Sequence> defaults = new Dictionary<string, Sequence>();

        /// <param name="version">the language version (31, 40...) of the functions using these options</param>
        public OptionsParameter(int version)
        {
        }

        public void addAllowedOption(string name, SequenceType type, Sequence defaultValue = null)
        {
            allowed[name] = type;
            if (defaultValue != null)
            {
                defaults[name] = defaultValue;
            }
        }

        /// <summary>
        /// The value of each known option: the supplied value, converted by the function conversion rules
        /// to the option's type (XPTY0004 if it cannot be), else the default. Other keys are ignored.
        /// </summary>
        public IDictionary<string, GroundedValue> processSuppliedOptions(MapItem supplied, XPathContext context, int version)
        {
            Dictionary<string, GroundedValue> result = new Dictionary<string, GroundedValue>();
            foreach (KeyValuePair<string, Sequence> d in defaults)
            {
                result[d.Key] = d.Value.materialize();
            }
            if (supplied == null)
            {
                return result;
            }
            foreach (ma.map.KeyValuePair pair in supplied.keyValuePairs())
            {
                string name = pair.key.getStringValue();
                if (pair.key is StringValue && allowed.TryGetValue(name, out SequenceType type))
                {
                    result[name] = convert(name, pair.value, type, context);
                }
            }
            return result;
        }

        private static GroundedValue convert(string name, GroundedValue value, SequenceType type, XPathContext context)
        {
            if (type.getPrimaryType() is AtomicType target && value.getLength() == 1 && value.head() is AtomicValue av)
            {
                bool promote = av is UntypedAtomicValue
                    || target == BuiltInAtomicType.DOUBLE && av is NumericValue
                    || target == BuiltInAtomicType.STRING && av is AnyURIValue;
                if (promote)
                {
                    value = Converter.convert(av, target, context.getConfiguration().getConversionRules());
                }
            }
            if (!type.matches(value, null))
            {
                throw new XPathException("Value of option '" + name + "' is " + Err.depictSequence(value) + ", which does not match the required type " + type, "XPTY0004");
            }
            return value;
        }
    }
}
