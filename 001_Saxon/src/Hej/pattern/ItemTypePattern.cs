namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>A pattern matching every item of a given item type (e.g. <c>.[. instance of xs:integer]</c>, or a type pattern).</summary>
    public class ItemTypePattern : Pattern
    {
        private readonly ItemType itemType;

        public ItemTypePattern(ItemType type)
        {
            itemType = type;
        }

        /// <summary>
        /// The context is unused. Matching depends only on the type, so atomic values and other
        /// non-node items can match as well as nodes.
        /// </summary>
        public override bool matches(Item item, XPathContext context) => itemType.matches(item);

        public override UType getUType() => itemType.getUType();

        public override ItemType getItemType() => itemType;

        public override double getDefaultPriority() => itemType.getDefaultPriority();

        public override Expression copy(RebindingMap rebindings)
        {
            // The ItemType is shared rather than copied. A type holds no variable references, so
            // there is nothing to rebind.
            ItemTypePattern n = new ItemTypePattern(itemType);
            n.setOriginalText(getOriginalText());
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }

        public override bool Equals(object other) => other is ItemTypePattern p && p.itemType.Equals(itemType);

        /// <summary>
        /// The constant differs from NodeTestPattern's, so the two pattern kinds hash apart even
        /// when their wrapped tests hash alike.
        /// </summary>
        protected internal override int computeHashCode() => 0x3c1a5b9e ^ itemType.GetHashCode();

        public override string toShortString() => ".[. instance of " + itemType + "]";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement("p.itemType", this);
            @out.emitAttribute("type", itemType.toExportString());
            @out.endElement();
        }
    }
}
