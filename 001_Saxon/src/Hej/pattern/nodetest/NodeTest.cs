namespace Saxon.Hej.pattern.nodetest
{
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type;

    /// <summary>
    /// The node test of an axis step (a kind test, a name test or a wildcard): a condition on nodes
    /// that also describes, as an item type, the nodes it selects.
    /// </summary>
    public interface NodeTest : NodePredicate
    {
        /// <summary>The item type of the nodes this test selects.</summary>
        ItemType getItemType();

        /// <summary>The node kinds (and other item kinds) this test can select.</summary>
        UType getUType();

        /// <summary>The condition the test puts on node names (<c>*</c> if none).</summary>
        QNameTest getQNameTest();
    }
}
