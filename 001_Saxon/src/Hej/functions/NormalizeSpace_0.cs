namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:normalize-space with no argument: the string value of the context item with its whitespace normalized.</summary>
    public class NormalizeSpace_0 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) => StringValue.makeStringValue(Whitespace.collapseWhitespace(contextString(context)));
    }
}
