namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>element-available($name): whether the name is that of an XSLT instruction (or extension instruction) this processor implements.</summary>
    public class ElementAvailable : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string name = arguments[0].head().getStringValue();
            StructuredQName qName = qNameArg(name, true, "element", "XTDE1440", context);
            Configuration config = context.getConfiguration();
            return BooleanValue.get(config.makeStyleNodeFactory(new style.Compilation(config, config.getDefaultXsltCompilerInfo())).isElementAvailable(qName.getNamespaceUri(), qName.getLocalPart(), true));
        }
    }
}
