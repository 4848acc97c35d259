namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;

    /// <summary>A tree implementation, as a factory of the builders that construct trees of that kind.</summary>
    public abstract class TreeModel
    {
        public abstract Builder makeBuilder(PipelineConfiguration pipe);

        public abstract string getName();

        /// <summary>The tiny tree: compact, immutable; the default.</summary>
        public static readonly TreeModel TINY_TREE = new Model("TinyTree", pipe => new tree.tiny.TinyBuilder(pipe));

        private sealed class Model : TreeModel
        {
            private readonly string name;
            private readonly global::System.Func<PipelineConfiguration, Builder> factory;

            public Model(string name, global::System.Func<PipelineConfiguration, Builder> factory)
            {
                this.name = name;
                this.factory = factory;
            }

            public override Builder makeBuilder(PipelineConfiguration pipe) => factory(pipe);

            public override string getName() => name;
        }
    }
}
