namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type.coercion;
    using Saxon.Hej.value;

    /// <summary>
    /// The options a function accepts in an options-map argument: for each option name its required
    /// type and, optionally, the value to use when it is absent.
    /// </summary>
    public class OptionsParameter
    {
        private readonly Dictionary<string, SequenceType> allowed = new Dictionary<string, SequenceType>();
        private readonly Dictionary<string, Sequence> defaults = new Dictionary<string, Sequence>();

        private readonly int version;

        /// <param name="version">the language version (31, 40...) whose coercion rules apply to supplied values</param>
        public OptionsParameter(int version)
        {
            this.version = version;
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
        /// The value of each known option: the supplied value, coerced to the option's type (XPTY0004 if it
        /// cannot be), else the default. Other keys are ignored.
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

        private GroundedValue convert(string name, GroundedValue value, SequenceType type, XPathContext context)
        {
            Configuration config = context.getConfiguration();
            return CoercionRules.forVersion(config, version).coerce(value, type, SequenceType.ANY_SEQUENCE, config,
                () => new RoleDiagnostic(-1, "value of the " + name + " option", 0), Loc.NONE).materialize();
        }
    }
}
