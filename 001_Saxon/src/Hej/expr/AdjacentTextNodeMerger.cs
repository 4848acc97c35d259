namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;

    /// <summary>
    /// Delivers the value of its operand with each run of adjacent text nodes merged into one text
    /// node, and zero-length text nodes dropped (as when a sequence constructor builds content).
    /// </summary>
    public sealed class AdjacentTextNodeMerger : UnaryExpression
    {
        public AdjacentTextNodeMerger(Expression p0) : base(p0)
        {
        }

        public override string getStreamerName() => "AdjacentTextNodeMerger";

        protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

        public override string getExpressionName() => "mergeAdj";

        /// <summary>
        /// Zero-length text nodes are dropped, so even an operand that cannot be empty may yield
        /// nothing.
        /// </summary>
        protected internal override int computeCardinality() => getBaseExpression().getCardinality() | StaticProperty.ALLOWS_ZERO;

        public static bool isTextNode(Item item) => item is NodeInfo n && n.getNodeKind() == Type.TEXT;

        public override SequenceIterator iterate(XPathContext context)
        {
            List<Item> result = new List<Item>();
            UnicodeBuilder text = new UnicodeBuilder();
            SequenceIterator iter = getBaseExpression().iterate(context);
            // The loop ends only when next() returns null. That end marker also passes through the
            // flush below, so a trailing run of text is emitted before returning.
            for (Item item; ; )
            {
                item = iter.next();
                if (isTextNode(item))
                {
                    text.accept(item.getUnicodeStringValue());
                    continue;
                }
                // Only non-empty runs are flushed. Adjacent text nodes "a", "" and "b" become one
                // node "ab", and a lone zero-length text node vanishes.
                if (!text.isEmpty())
                {
                    Orphan o = new Orphan(context.getConfiguration());
                    o.setNodeKind(Type.TEXT);
                    o.setStringValue(text.toUnicodeString());
                    result.Add(o);
                    // A fresh builder makes the next run start empty rather than continuing the
                    // one just flushed.
                    text = new UnicodeBuilder();
                }
                if (item == null)
                {
                    return new ListIterator.Of<Item>(result);
                }
                result.Add(item);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            AdjacentTextNodeMerger m = new AdjacentTextNodeMerger(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, m);
            return m;
        }
    }
}
