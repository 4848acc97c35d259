namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>
    /// The local variables of one function or template activation: an array of values indexed by
    /// slot number, with the slot manager that names the slots.
    /// </summary>
    public class StackFrame
    {
        internal static readonly Sequence[] NO_VALUES = new Sequence[0];

        public static readonly StackFrame EMPTY = new StackFrame(new SlotManager(0), NO_VALUES);

        internal readonly SlotManager map;
        internal readonly Sequence[] slots;
        private System.Collections.Generic.Stack<Sequence> dynamicStack;

        public StackFrame(SlotManager map, Sequence[] slots)
        {
            this.map = map;
            this.slots = slots;
        }

        public SlotManager getStackFrameMap() => map;

        public Sequence[] getStackFrameValues() => slots;

        /// <summary>
        /// Hold a value computed outside the normal flow (a buffered streamed input) for an expression
        /// evaluated in this frame to take with popDynamicValue.
        /// </summary>
        public void pushDynamicValue(Sequence value)
        {
            dynamicStack ??= new System.Collections.Generic.Stack<Sequence>();
            dynamicStack.Push(value);
        }

        /// <summary>Take the value most recently pushed with pushDynamicValue; null if none is held.</summary>
        public Sequence popDynamicValue() => dynamicStack?.Count > 0 ? dynamicStack.Pop() : null;

        /// <summary>A frame with the same map and a separate copy of the values.</summary>
        public StackFrame copy()
        {
            return new StackFrame(map, (Sequence[])slots.Clone());
        }
    }
}
