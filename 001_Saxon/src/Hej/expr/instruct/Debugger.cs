namespace Saxon.Hej.expr.instruct
{
    /// <summary>A debugger attached to a configuration: it supplies the slot managers of the stack frames it inspects.</summary>
    public interface Debugger
    {
        /// <summary>A new slot manager for a stack frame of compiled code.</summary>
        SlotManager makeSlotManager();
    }
}
