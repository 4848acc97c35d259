namespace Saxon.Hej.pattern.nodetest
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>
    /// The wildcard <c>*</c> in an axis step: it selects the XML nodes of the axis's principal
    /// node kind, and every node of a JSON tree (JNode).
    /// </summary>
    public sealed class NodeTestStar : GNodeType
    {
        private readonly NodeKindType principal;

        public NodeTestStar(int principalNodeKind)
        {
            principal = NodeKindType.of(principalNodeKind);
        }

        public override Genre getGenre() => Genre.ANY;

        public override UType getUType() => principal.getUType().union(UType.JNODE);

        public override bool matches(Item item) => principal.matches(item) || (item is GNode && item.getGenre() == Genre.JNODE);

        public override int getPrimitiveType() => Type.NODE;

        public override double getDefaultPriority() => -0.5;

        public override string getBasicAlphaCode() => "";

        public override string ToString() => "*";
    }
}
