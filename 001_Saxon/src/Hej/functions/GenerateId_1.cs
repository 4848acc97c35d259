namespace Saxon.Hej.functions
{
    using Saxon.Ejava.lang;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:generate-id($node): a string that identifies the node uniquely, made of letters and digits; "" for the empty sequence.</summary>
    public class GenerateId_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            if (node == null)
            {
                return StringValue.EMPTY_STRING;
            }
            StringBuilder sb = new StringBuilder();
            node.generateId(sb);
            return new StringValue(sb.ToString());
        }
    }
}
