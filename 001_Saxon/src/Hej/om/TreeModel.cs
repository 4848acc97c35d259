namespace Saxon.Hej.om
{
    using Saxon.Hej.@event;

    /// <summary>A tree implementation, as a factory of the builders that construct trees of that kind.</summary>
    public abstract class TreeModel
    {
        public abstract Builder makeBuilder(PipelineConfiguration pipe);

        public abstract string getName();
    }
}
