namespace Saxon.Hej.type.gnode
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>The type <c>gnode()</c>: every node, whether of an XML tree or of a JSON tree (a JNode).</summary>
    public sealed class AnyGNodeType : GNodeType
    {
        private static readonly AnyGNodeType INSTANCE = new AnyGNodeType();

        private AnyGNodeType() { }

        public static AnyGNodeType getInstance() => INSTANCE;

        public override Genre getGenre() => Genre.ANY;

        public override UType getUType() => UType.XNODE.union(UType.JNODE);

        public override bool matches(Item item) => item is GNode;

        public override int getPrimitiveType() => Type.NODE;

        public override double getDefaultPriority() => -0.5;

        public override string getBasicAlphaCode() => "";

        public override string ToString() => "gnode()";
    }
}
