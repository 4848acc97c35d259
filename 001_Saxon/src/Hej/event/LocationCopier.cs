namespace Saxon.Hej.@event
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;

    /// <summary>
    /// A copy informee that gives each element copied from a tree the location (system id, line and
    /// column) of its original, so errors in the copy are reported against the source.
    /// </summary>
    public class LocationCopier : CopyInformee
    {
        private readonly bool wholeDocument;
        private readonly string systemId;

        /// <param name="wholeDocument">true if a whole document is copied: each element keeps its own system id;
        /// otherwise the given system id is used throughout</param>
        /// <param name="systemId">the system id of the copied tree</param>
        public LocationCopier(bool wholeDocument, string systemId)
        {
            this.wholeDocument = wholeDocument;
            this.systemId = systemId;
        }

        public object notifyElementNode(NodeInfo element)
        {
            string sid = wholeDocument ? element.getSystemId() ?? systemId : systemId;
            return new Loc(sid, element.getLineNumber(), element.getColumnNumber());
        }
    }
}
