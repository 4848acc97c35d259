namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type;

    /// <summary>
    /// A pattern <c>T[n]</c> with T a node test and n a constant integer: a node matches if it passes
    /// the test and is the n-th of its siblings that do.
    /// </summary>
    public class SimplePositionalPattern : Pattern
    {
        private readonly NodeTest nodeTest;
        private readonly int position;

        public SimplePositionalPattern(NodeTest nodeTest, int position)
        {
            this.nodeTest = nodeTest;
            this.position = position;
        }

        public NodeTest getNodeTest() => nodeTest;

        public int getPosition() => position;

        public override bool matches(Item item, XPathContext context)
        {
            // Only GNode items can match. The node test runs first, so siblings are counted only
            // for a node that could match.
            if (!(item is GNode node) || !nodeTest.test(node))
            {
                return false;
            }
            // Only preceding siblings that pass the same test are counted, and p starts at 1 for
            // the node itself. For T[3], two such siblings give p == 3, which matches. A third
            // sibling makes p 4, so the scan stops early and closes the iterator.
            SequenceIterator preceding = node.iteratePrecedingSiblingAxis(nodeTest);
            int p = 1;
            while (preceding.next() != null)
            {
                if (++p > position)
                {
                    preceding.close();
                    return false;
                }
            }
            return p == position;
        }

        public override UType getUType() => nodeTest.getUType();

        public override ItemType getItemType() => nodeTest.getItemType();

        /// <summary>
        /// -1 unless the name test names one specific name.
        /// </summary>
        public override int getFingerprint() => nodeTest.getQNameTest() is SpecificQNameTest s ? s.getFingerprint() : -1;

        public override Expression copy(RebindingMap rebindings)
        {
            // The pattern holds no variables, so the rebindings are not used and the same NodeTest
            // instance is reused.
            SimplePositionalPattern n = new SimplePositionalPattern(nodeTest, position);
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }

        public override bool Equals(object other) => other is SimplePositionalPattern p && p.position == position && p.nodeTest.Equals(nodeTest);

        /// <summary>
        /// Consistent with Equals: two patterns that are equal have the same test and position, so
        /// they hash alike.
        /// </summary>
        protected internal override int computeHashCode() => nodeTest.GetHashCode() ^ (position << 16);

        public override string toShortString() => nodeTest + "[" + position + "]";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("p.simPos", this);
            @out.emitAttribute("test", nodeTest.getItemType().toExportString());
            @out.emitAttribute("pos", position.ToString());
            @out.endElement();
        }
    }
}
