namespace Saxon.Hej.pattern.nodetest
{
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>The node test that every node passes, as used to select all nodes on an axis.</summary>
    public sealed class AnyGNode : NodeTest
    {
        public static readonly AnyGNode TEST = new AnyGNode();

        private AnyGNode() { }

        public bool test(GNode node) => true;

        public ItemType getItemType() => AnyGNodeType.getInstance();

        public UType getUType() => AnyGNodeType.getInstance().getUType();

        public QNameTest getQNameTest() => AnyQNameTest.getInstance();

        public override string ToString() => "gnode()";
    }
}
