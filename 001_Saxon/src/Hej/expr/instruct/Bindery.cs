namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// The values of the global variables and parameters of one package in one execution, each
    /// computed when first needed; it detects a variable whose value depends on itself.
    /// </summary>
    public class Bindery
    {
        private readonly Dictionary<GlobalVariable, GroundedValue> values = new Dictionary<GlobalVariable, GroundedValue>();
        private readonly HashSet<GlobalVariable> executing = new HashSet<GlobalVariable>();

        /// <summary>The value of the variable, or null if it has not been computed yet.</summary>
        public GroundedValue getGlobalVariableValue(GlobalVariable binding) => values.TryGetValue(binding, out GroundedValue v) ? v : null;

        /// <summary>Set (or, for saxon:assign, reset) the value of a variable.</summary>
        public void setGlobalVariable(GlobalVariable binding, GroundedValue value)
        {
            values[binding] = value;
        }

        /// <summary>Note that the variable's value is being computed; XTDE0640 (XQDY0054 in a query) if it already is (a circular definition).</summary>
        public void setExecuting(GlobalVariable binding)
        {
            if (!executing.Add(binding))
            {
                throw new XPathException("Circular definition of global variable $" + binding.getVariableQName().getDisplayName(),
                    binding.getPackageData().getHostLanguage() == Saxon.Api.HostLanguage.XSLT ? "XTDE0640" : "XQDY0054", binding);
            }
        }

        public void setNotExecuting(GlobalVariable binding)
        {
            executing.Remove(binding);
        }
    }
}
