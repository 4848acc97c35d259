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

        public void clear()
        {
            parameters.Clear();
        }

        /// <summary>
        /// The value supplied for a parameter, checked against its required type: null if none was
        /// supplied, XTTE0590 if it does not match. With conversion rules, the value is first coerced
        /// by the 3.1 coercion rules.
        /// </summary>
        public GroundedValue convertParameterValue(StructuredQName name, SequenceType requiredType, bool applyConversionRules, XPathContext context)
        {
            if (applyConversionRules)
            {
                return convertParameterValue(name, requiredType, 31, context);
            }
            GroundedValue val = get(name);
            if (val != null && requiredType != null && !requiredType.matches(val, context.getConfiguration().getTypeHierarchy()))
            {
                throw new XPathException("The value supplied for parameter $" + name.getDisplayName()
                    + " does not match the required type " + requiredType, "XTTE0590");
            }
            return val;
        }

        /// <summary>
        /// The value supplied for a parameter coerced to its required type by the coercion rules of a language
        /// version (31, 40): null if none was supplied, XTTE0590 if it cannot be coerced.
        /// </summary>
        public GroundedValue convertParameterValue(StructuredQName name, SequenceType requiredType, int version, XPathContext context)
        {
            GroundedValue val = get(name);
            if (val == null || requiredType == null)
            {
                return val;
            }
            Configuration config = context.getConfiguration();
            return type.coercion.CoercionRules.forVersion(config, version).coerce(val, requiredType, SequenceType.ANY_SEQUENCE, config,
                () => new parser.RoleDiagnostic(parser.RoleDiagnostic.VARIABLE, name.getDisplayName(), 0, "XTTE0590"), parser.Loc.NONE).materialize();
        }
    }
}
