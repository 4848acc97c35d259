namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>fn:root($node): the root of the tree containing the node.</summary>
    public class Root_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            // An empty argument gives null from head(), and so the result is an empty sequence.
            return node == null ? value.EmptySequence.getInstance() : node.getRoot();
        }

        public override string getStreamerName() => "Root";
    }
}
