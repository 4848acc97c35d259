namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:prefix-from-QName: the prefix of a QName as an xs:NCName; empty if there is none.</summary>
    public class PrefixFromQName : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            if (!(arguments[0].head() is QualifiedNameValue q))
            {
                return EmptySequence.getInstance();
            }
            string p = q.getPrefix();
            return p.Length == 0 ? EmptySequence.getInstance() : new StringValue(p, BuiltInAtomicType.NCNAME);
        }
    }
}
