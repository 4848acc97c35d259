namespace Saxon.Hej.functions.hof
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:function-name($func): the name of the function, or the empty sequence if it is anonymous.</summary>
    public class FunctionName : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            StructuredQName name = ((FunctionItem)arguments[0].head()).getFunctionName();
            return name == null || name.hasURI(NamespaceUri.ANONYMOUS) ? EmptySequence.INSTANCE : (Sequence)new QNameValue(name, BuiltInAtomicType.QNAME);
        }
    }
}
