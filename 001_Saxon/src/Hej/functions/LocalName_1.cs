namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:local-name($node): the local part of the node's name, or "" if it has none or the argument is empty.</summary>
    public class LocalName_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            return node == null ? StringValue.EMPTY_STRING : new StringValue(node.getLocalPart());
        }
    }
}
