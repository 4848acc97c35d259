namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:name($node): the lexical name of the node, or "" if it has none or the argument is empty.</summary>
    public class Name_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            return node == null ? StringValue.EMPTY_STRING : new StringValue(node.getDisplayName());
        }
    }
}
