namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:QName: the QName with the given namespace URI and lexical name (FOCA0002 if the name is invalid, or has a prefix but no namespace).</summary>
    public class QNameFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string uri = stringArg(arguments[0]).ToString();
            string lexical = arguments[1].head().getStringValue();
            string[] parts;
            try
            {
                parts = NameChecker.getQNameParts(lexical);
            }
            catch (QNameException e)
            {
                throw new XPathException(e.Message, "FOCA0002", context);
            }
            if (parts[0].Length != 0 && uri.Length == 0)
            {
                throw new XPathException("QName " + Err.wrap(lexical) + " has a prefix but no namespace URI", "FOCA0002", context);
            }
            return new QNameValue(new StructuredQName(parts[0], uri, parts[1]), BuiltInAtomicType.QNAME);
        }
    }
}
