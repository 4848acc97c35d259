namespace Saxon.Hej.lib
{

    /// <summary>Supplies the numberer used to format numbers and dates in a given language.</summary>
    public abstract class LocalizerFactory
    {
        /// <summary>A numberer for the language (an ISO code); country may refine it, or be ignored.</summary>
        public abstract Numberer getNumberer(string language, string country);
    }
}
