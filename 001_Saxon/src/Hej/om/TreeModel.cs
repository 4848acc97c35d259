namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;

    /// <summary>A tree implementation, as a factory of the builders that construct trees of that kind.</summary>
    public abstract class TreeModel
    {
        public abstract Builder makeBuilder(PipelineConfiguration pipe);

        public abstract string getName();

        /// <summary>True if trees of this model can be updated in place (by XQuery Update).</summary>
        public abstract bool isMutable();

        /// <summary>The tiny tree: compact, immutable; the default.</summary>
        public static readonly TreeModel TINY_TREE = new Model("TinyTree", false, pipe => new tree.tiny.TinyBuilder(pipe));

        /// <summary>The linked tree: one object per node, and mutable.</summary>
        public static readonly TreeModel LINKED_TREE = new Model("LinkedTree", true, pipe => new tree.linked.LinkedTreeBuilder(pipe, Durability.LASTING));

        private sealed class Model : TreeModel
        {
            private readonly string name;
            private readonly bool mutable;
            private readonly global::System.Func<PipelineConfiguration, Builder> factory;

            public Model(string name, bool mutable, global::System.Func<PipelineConfiguration, Builder> factory)
            {
                this.name = name;
                this.mutable = mutable;
                this.factory = factory;
            }

            public override bool isMutable() => mutable;

            public override Builder makeBuilder(PipelineConfiguration pipe) => factory(pipe);

            public override string getName() => name;
        }
    }
}
