using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// A one-item iterator that also carries grouping state, letting a single pushed item act as
    /// the focus of a group.
    /// </summary>
    public class ManualGroupIterator : ManualIterator, GroupIterator
    {
        private AtomicSequence currentGroupingKey;
        private GroundedValue currentGroupItems;

        /**
     * Create the iterator
     *
     * @param item the item to be delivered by this iterator
     */
        public ManualGroupIterator(Item item, int position) : base(item, position)
        {
        }

        /**
     * Get a clone of this iterator, positioned at the same place as this iterator
     *
     * @return a clone of this iterator, positioned at the same position as the current iterator
     */
        public ManualGroupIterator getSnapShot(XPathContext context)
        {
            // Returns this iterator itself rather than a copy, so snapshots share the same key and
            // group.
            return this;
        }

        /**
     * Set the current grouping key
     *
     * @param key the current grouping key, as determined by xsl:for-each-group
     */
        public void setCurrentGroupingKey(AtomicSequence key)
        {
            currentGroupingKey = key;
        }

        /**
     * Ask for the current grouping key
     *
     * @return the current grouping key, as determined by xsl:for-each-group
     */
        public AtomicSequence getCurrentGroupingKey()
        {
            return currentGroupingKey;
        }

        /**
     * Set the current group (that is, the items of xsl:for-each-group currently being processed)
     *
     * @param group the items in the current group
     */
        public void setCurrentGroup(GroundedValue group)
        {
            currentGroupItems = group;
        }

        public void appendToCurrentGroup(Item item)
        {
            // The group is replaced by the single item, not extended, so after this call it holds
            // only that item.
            currentGroupItems = item;
        }

        public void startNewCurrentGroup(Item item)
        {
            currentGroupItems = item;
        }

        /**
     * Get the current group (that is, the items of xsl:for-each-group currently being processed)
     *
     * @return the items in the current group
     */

        public GroundedValue currentGroup()
        {
            return currentGroupItems;
        }

        public bool currentGroupContains(NodeInfo node)
        {
            // Throws if no group has been set, because currentGroupItems is still null.
            return currentGroupItems.containsNode(node);
        }
    }
}
