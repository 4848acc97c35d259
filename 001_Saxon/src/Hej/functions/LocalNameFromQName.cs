namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:local-name-from-QName: the local part of a QName as an xs:NCName.</summary>
    public class LocalNameFromQName : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // An empty argument gives the empty sequence.
            if (!(arguments[0].head() is QualifiedNameValue q))
            {
                return EmptySequence.getInstance();
            }
            // The local part is typed xs:NCName, not xs:string.
            return new StringValue(q.getLocalName(), BuiltInAtomicType.NCNAME);
        }
    }
}
