namespace Saxon.Hej.pattern.nodetest
{
    using System.Linq;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>A test matching nodes of any of several kinds.</summary>
    public sealed class MultipleNodeKindTest : XNodeType
    {
        /// <summary>The nodes that can be children: elements, text, comments and processing instructions.</summary>
        public static readonly MultipleNodeKindTest CHILD_NODE =
            new MultipleNodeKindTest(Type.ELEMENT, Type.TEXT, Type.COMMENT, Type.PROCESSING_INSTRUCTION);

        private readonly int[] kinds;
        private readonly UType uType;

        private MultipleNodeKindTest(params int[] kinds)
        {
            this.kinds = kinds;
            // The UType is the union of the UTypes of the kinds, starting from VOID, so an empty
            // list of kinds gives VOID.
            uType = kinds.Aggregate(UType.VOID, (u, k) => u.union(NodeKindType.of(k).getUType()));
        }

        public override UType getUType() => uType;

        /// <summary>
        /// Only NodeInfo items can match. The kinds array is searched in order on each call.
        /// </summary>
        public override bool matches(Item item) => item is NodeInfo node && kinds.Contains(node.getNodeKind());

        public override int getPrimitiveType() => Type.NODE;

        /// <summary>
        /// The priority is -0.5 whatever the kinds are.
        /// </summary>
        public override double getDefaultPriority() => -0.5;

        public override string getBasicAlphaCode() => "N";

        public override string ToString() => "(" + string.Join("|", kinds.Select(k => NodeKindType.of(k).ToString())) + ")";
    }
}
