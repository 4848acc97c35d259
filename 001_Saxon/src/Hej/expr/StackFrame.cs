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

        public StackFrame(SlotManager map, Sequence[] slots)
        {
            this.map = map;
            this.slots = slots;
        }

        public SlotManager getStackFrameMap() => map;

        public Sequence[] getStackFrameValues() => slots;

        /// <summary>A frame with the same map and a separate copy of the values.</summary>
        public StackFrame copy()
        {
            return new StackFrame(map, (Sequence[])slots.Clone());
        }
    }
}
