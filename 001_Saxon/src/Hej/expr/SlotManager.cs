namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;

    /// <summary>
    /// Allocates the slots of a stack frame to the local variables of a function, template or
    /// other body, and remembers the name given to each slot.
    /// </summary>
    public class SlotManager
    {
        private readonly List<StructuredQName> variableMap = new List<StructuredQName>();
        private int numberOfVariables;

        public SlotManager()
        {
        }

        /// <summary>A slot manager with the given number of unnamed slots already allocated.</summary>
        public SlotManager(int n)
        {
            numberOfVariables = n;
            for (int i = 0; i < n; i++)
            {
                variableMap.Add(null);
            }
        }

        public int getNumberOfVariables() => numberOfVariables;

        /// <summary>Set the number of slots, for example after allocation done elsewhere.</summary>
        public void setNumberOfVariables(int numberOfVariables)
        {
            this.numberOfVariables = numberOfVariables;
            while (variableMap.Count < numberOfVariables)
            {
                variableMap.Add(null);
            }
            if (variableMap.Count > numberOfVariables)
            {
                variableMap.RemoveRange(numberOfVariables, variableMap.Count - numberOfVariables);
            }
        }

        /// <summary>The name given to each slot, indexed by slot number (null for an unnamed slot).</summary>
        public List<StructuredQName> getVariableMap() => variableMap;

        /// <summary>Allocate the next slot to a variable, returning its number.</summary>
        public virtual int allocateSlotNumber(StructuredQName qName, LocalBinding binding)
        {
            variableMap.Add(qName);
            return numberOfVariables++;
        }

        /// <summary>Write the state of the context (focus, local variables) to the logger, for diagnostics; the base writes nothing.</summary>
        public virtual void showStackFrame(XPathContext context, Logger logger)
        {
        }
    }
}
