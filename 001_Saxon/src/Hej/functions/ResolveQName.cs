namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:resolve-QName: a lexical QName resolved against the in-scope namespaces of an element, the default namespace included (FOCA0002, FONS0004).</summary>
    public class ResolveQName : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item lexical = arguments[0].head();
            if (lexical == null)
            {
                return EmptySequence.getInstance();
            }
            NodeInfo element = (NodeInfo)arguments[1].head();
            return new QNameValue(StructuredQName.fromLexicalQName(lexical.getStringValue(), true, 0, element.getAllNamespaces()), BuiltInAtomicType.QNAME);
        }
    }
}
