namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>
    /// A pattern matching only the anchor node: the node from which a (streamed) selection starts,
    /// which outside streaming is the context item. Used as the upper part of patterns like
    /// <c>anchor/child::x</c>.
    /// </summary>
    public class AnchorPattern : Pattern
    {
        private static readonly AnchorPattern THE_INSTANCE = new AnchorPattern();

        public static AnchorPattern getInstance() => THE_INSTANCE;

        protected internal AnchorPattern()
        {
        }

        public override bool matches(Item item, XPathContext context) => item.Equals(context.getContextItem());

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context) => node.Equals(anchor);

        public override UType getUType() => UType.XNODE;

        public override ItemType getItemType() => AnyXNodeType.getInstance();

        public override Expression copy(RebindingMap rebindings) => this;

        public override string toShortString() => ".";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("p.anchor", this);
            @out.endElement();
        }
    }
}
