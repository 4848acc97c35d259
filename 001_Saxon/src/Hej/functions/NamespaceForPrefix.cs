namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:namespace-uri-for-prefix: the namespace an element binds to a prefix (the default namespace for an empty prefix); empty if none.</summary>
    public class NamespaceForPrefix : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo element = (NodeInfo)arguments[1].head();
            NamespaceUri uri = element.getAllNamespaces().getURIForPrefix(stringArg(arguments[0]).ToString(), true);
            return uri == null || uri.isEmpty() ? EmptySequence.getInstance() : new AnyURIValue(uri.ToString());
        }
    }
}
