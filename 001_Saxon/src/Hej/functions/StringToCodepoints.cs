namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:string-to-codepoints: the code points of the string as integers; empty for an empty or zero-length string.</summary>
    public class StringToCodepoints : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item item = arguments[0].head();
            return item == null ? EmptySequence.getInstance() : SequenceTool.toLazySequence(StringValue.makeStringValue(item.getUnicodeStringValue()).iterateCharacters());
        }
    }
}
