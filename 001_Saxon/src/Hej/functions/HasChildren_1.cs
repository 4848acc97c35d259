namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:has-children($node): whether the node has a child; false for the empty sequence.</summary>
    public class HasChildren_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            return BooleanValue.get(node != null && node.hasChildNodes());
        }
    }
}
