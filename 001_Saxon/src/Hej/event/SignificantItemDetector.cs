namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>Decides which items count as content for xsl:on-empty and xsl:on-non-empty.</summary>
    public static class SignificantItemDetector
    {
        /// <summary>
        /// False for an item that does not count as content: a zero-length text node, a document
        /// node without children, or an atomic value whose string value is zero-length.
        /// </summary>
        public static bool isSignificant(Item item)
        {
            if (item is NodeInfo node)
            {
                int kind = node.getNodeKind();
                return !(kind == Type.TEXT && node.getUnicodeStringValue().length() == 0
                    || kind == Type.DOCUMENT && !node.hasChildNodes());
            }
            if (item is AtomicValue)
            {
                return item.getUnicodeStringValue().length() != 0;
            }
            return true;
        }
    }
}
