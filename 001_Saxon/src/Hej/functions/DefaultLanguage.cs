namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:default-language: the configuration's default language, as an xs:language.</summary>
    public class DefaultLanguage : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The result is typed xs:language, not xs:string.
            return new StringValue(context.getConfiguration().getDefaultLanguage(), BuiltInAtomicType.LANGUAGE);
        }
    }
}
