namespace Saxon.Hej.lib
{
    using Saxon.Hej.om;

    /// <summary>
    /// Receives the invalidities found while validating a document: startReporting is called when the
    /// validation episode starts, reportInvalidity once for each failure, and endReporting at the end.
    /// Any method may throw an XPathException.
    /// </summary>
    public interface InvalidityHandler
    {
        /// <param name="systemId">the system ID of the document being validated, or null</param>
        void startReporting(string systemId);

        void reportInvalidity(Invalidity failure);

        /// <summary>The outcome of the episode as the handler reports it; may be empty or null.</summary>
        Sequence endReporting();
    }
}
