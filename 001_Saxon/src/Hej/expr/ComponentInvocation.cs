namespace Saxon.Hej.expr
{
    using Saxon.Hej.trans;

    /// <summary>
    /// An expression that invokes a component (a call on a template, function, attribute set, or a
    /// reference to a global variable): the target is either fixed, or found at run time in a
    /// binding slot of the current component.
    /// </summary>
    public interface ComponentInvocation
    {
        /// <summary>The target if it is known statically, or null.</summary>
        Component getFixedTarget();

        /// <summary>The binding slot (into the current component's bindings), or -1 if not allocated.</summary>
        int getBindingSlot();

        void setBindingSlot(int slot);

        SymbolicName getSymbolicName();
    }
}
