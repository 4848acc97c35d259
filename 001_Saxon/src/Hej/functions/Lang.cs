namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:lang($language, $node): whether the xml:lang of the node (from its nearest ancestor-or-self
    /// that has one) is the language, or a sublanguage of it, ignoring case. Without $node, the context node.
    /// </summary>
    public class Lang : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)(getArity() == 2 ? arguments[1].head()
                : ContextItemAccessorFunction.getContextItem(context, AnyXNodeType.getInstance(), getDescription()));
            string test = arguments[0].head()?.getStringValue() ?? "";
            for (; node != null; node = node.getParent() as NodeInfo)
            {
                string lang = node.getAttributeValue(NamespaceUri.XML, "lang");
                if (lang != null)
                {
                    return BooleanValue.get(lang.Equals(test, StringComparison.OrdinalIgnoreCase)
                        || lang.StartsWith(test + "-", StringComparison.OrdinalIgnoreCase));
                }
            }
            return BooleanValue.FALSE;
        }
    }
}
