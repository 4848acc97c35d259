using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.s9api
{
    /// <summary>
    /// The location of a construct in a source document, stylesheet or query: system id, line
    /// and column. Line and column are -1 when unknown.
    /// </summary>
    public interface Location : SourceLocator
    {
        /// <summary>
        /// Get an immutable copy of this location, safe to keep after the object that supplied it
        /// (for example a parser positioned on the current event) has moved on.
        /// </summary>
        Location saveLocation();
    }
}
