namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>type-available($name): whether a schema type of that name is known (here, the built-in types).</summary>
    public class TypeAvailable : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string name = arguments[0].head().getStringValue();
            StructuredQName qName = qNameArg(name, true, "type", "XTDE1428", context);
            int fp = StandardNames.getFingerprint(qName.getNamespaceUri(), qName.getLocalPart());
            return BooleanValue.get(fp != -1 && BuiltInType.getSchemaType(fp) != null);
        }
    }
}
