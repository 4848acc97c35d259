namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type;

    /// <summary>A pattern consisting of a node test alone (e.g. <c>para</c>, <c>text()</c>, <c>@*</c>).</summary>
    public class NodeTestPattern : Pattern
    {
        private readonly NodeTest nodeTest;

        public NodeTestPattern(NodeTest test)
        {
            nodeTest = test;
        }

        public NodeTest getNodeTest() => nodeTest;

        /// <summary>
        /// Items that are not GNodes never match.
        /// </summary>
        public override bool matches(Item item, XPathContext context) => item is GNode node && nodeTest.test(node);

        public override UType getUType() => nodeTest.getUType();

        public override ItemType getItemType() => nodeTest.getItemType();

        /// <summary>
        /// Only a test for one specific name yields a fingerprint. Wildcards and kind-only tests
        /// give -1, meaning no single name.
        /// </summary>
        public override int getFingerprint() => nodeTest.getQNameTest() is SpecificQNameTest s ? s.getFingerprint() : -1;

        public override double getDefaultPriority() => nodeTest.getItemType().getDefaultPriority();

        public override Expression copy(RebindingMap rebindings)
        {
            // The node test is shared, because it has nothing to rebind.
            NodeTestPattern n = new NodeTestPattern(nodeTest);
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }

        public override bool Equals(object other) => other is NodeTestPattern n && n.nodeTest.Equals(nodeTest);

        protected internal override int computeHashCode() => 0x7aeffea8 ^ nodeTest.GetHashCode();

        public override string toShortString() => nodeTest.ToString();

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("p.nodeTest", this);
            // The item type form of the test is exported, not the NodeTest itself.
            @out.emitAttribute("test", nodeTest.getItemType().toExportString());
            @out.endElement();
        }
    }
}
