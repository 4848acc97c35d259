namespace Saxon.Hej.expr
{
    using Saxon.Hej.trans;

    /// <summary>The binding of a reference to a component (by symbolic name) to the component it resolves to.</summary>
    public class ComponentBinding
    {
        private readonly SymbolicName name;
        private readonly Component target;

        public ComponentBinding(SymbolicName name, Component target)
        {
            this.name = name;
            this.target = target;
        }

        public SymbolicName getSymbolicName() => name;

        public Component getTarget() => target;
    }
}
