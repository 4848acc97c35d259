namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>The values supplied for the global parameters of a stylesheet or the external variables of a query, by name.</summary>
    public class GlobalParameterSet
    {
        private readonly Dictionary<StructuredQName, GroundedValue> parameters = new Dictionary<StructuredQName, GroundedValue>();

        public GlobalParameterSet()
        {
        }

        public GlobalParameterSet(GlobalParameterSet existing)
        {
            foreach (KeyValuePair<StructuredQName, GroundedValue> e in existing.parameters)
            {
                parameters[e.Key] = e.Value;
            }
        }

        /// <summary>Supply a value for a parameter; null removes it.</summary>
        public void put(StructuredQName name, GroundedValue value)
        {
            if (value == null)
            {
                parameters.Remove(name);
            }
            else
            {
                parameters[name] = value;
            }
        }

        /// <summary>The value supplied for the parameter, or null.</summary>
        public GroundedValue get(StructuredQName name) => parameters.TryGetValue(name, out GroundedValue v) ? v : null;

        public bool containsKey(StructuredQName name) => parameters.ContainsKey(name);

        public ICollection<StructuredQName> getKeys() => parameters.Keys;

        public int getNumberOfKeys() => parameters.Count;

        public void clear()
        {
            parameters.Clear();
        }

        /// <summary>
        /// The value supplied for a parameter, checked against its required type: null if none was
        /// supplied, XTTE0590 if it does not match. Untyped atomic values are first cast to the
        /// required atomic type when conversion rules apply.
        /// </summary>
        public GroundedValue convertParameterValue(StructuredQName name, SequenceType requiredType, bool applyConversionRules, XPathContext context)
        {
            GroundedValue val = get(name);
            if (val == null || requiredType == null)
            {
                return val;
            }
            type.TypeHierarchy th = context.getConfiguration().getTypeHierarchy();
            if (applyConversionRules && requiredType.getPrimaryType() is type.AtomicType target)
            {
                List<Item> items = new List<Item>();
                foreach (Item item in val.asIterable())
                {
                    items.Add(item is UntypedAtomicValue u
                        ? type.Converter.convert(u, target, context.getConfiguration().getConversionRules())
                        : item);
                }
                val = SequenceExtent.makeSequenceExtent(items);
            }
            if (!requiredType.matches(val, th))
            {
                throw new XPathException("The value supplied for parameter $" + name.getDisplayName()
                    + " does not match the required type " + requiredType, "XTTE0590");
            }
            return val;
        }
    }
}
