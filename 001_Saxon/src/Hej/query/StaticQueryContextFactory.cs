namespace Saxon.Hej.query
{
    /// <summary>Makes the static query contexts of a configuration; a licensed edition installs one making its own kind.</summary>
    public class StaticQueryContextFactory
    {
        /// <summary>A new static query context, with the configuration's defaults if copyFromDefault is set.</summary>
        public virtual StaticQueryContext newStaticQueryContext(Configuration config, bool copyFromDefault) =>
            new StaticQueryContext(config, copyFromDefault);
    }
}
