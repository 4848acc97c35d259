namespace Saxon.Hej.om
{
    /// <summary>The document node of an updatable tree, which must drop its derived indexes once its content changes.</summary>
    public interface MutableDocumentInfo : MutableNodeInfo
    {
        /// <summary>Discard indexes (such as the ID table) built from the old content; they are rebuilt on demand.</summary>
        void resetIndexes();
    }
}
