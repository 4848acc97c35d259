namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using System.Threading;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// The values of the global variables and parameters of one package in one execution, each
    /// computed when first needed; it detects a variable whose value depends on itself. A thread that needs a value
    /// another thread is computing waits for it.
    /// </summary>
    public class Bindery
    {
        private readonly Dictionary<GlobalVariable, GroundedValue> values = new Dictionary<GlobalVariable, GroundedValue>();
        private readonly Dictionary<GlobalVariable, Thread> executing = new Dictionary<GlobalVariable, Thread>();

        /// <summary>The value of the variable, or null if it has not been computed yet.</summary>
        public GroundedValue getGlobalVariableValue(GlobalVariable binding)
        {
            lock (executing) return values.TryGetValue(binding, out GroundedValue v) ? v : null;
        }

        /// <summary>Set (or, for saxon:assign, reset) the value of a variable.</summary>
        public void setGlobalVariable(GlobalVariable binding, GroundedValue value)
        {
            lock (executing) values[binding] = value;
        }

        /// <summary>Note that the variable's value is being computed; XTDE0640 (XQDY0054 in a query) if this thread already
        /// is computing it (a circular definition). If another thread is, wait for it; true if the value is then there.</summary>
        public bool setExecuting(GlobalVariable binding)
        {
            lock (executing)
            {
                while (executing.TryGetValue(binding, out Thread t))
                {
                    if (t == Thread.CurrentThread)
                    {
                        throw new XPathException("Circular definition of global variable $" + binding.getVariableQName().getDisplayName(),
                            binding.getPackageData().getHostLanguage() == Saxon.Api.HostLanguage.XSLT ? "XTDE0640" : "XQDY0054", binding);
                    }
                    Monitor.Wait(executing);
                }
                if (values.ContainsKey(binding))
                {
                    return true;
                }
                executing[binding] = Thread.CurrentThread;
                return false;
            }
        }

        public void setNotExecuting(GlobalVariable binding)
        {
            lock (executing)
            {
                executing.Remove(binding);
                Monitor.PulseAll(executing);
            }
        }
    }
}
