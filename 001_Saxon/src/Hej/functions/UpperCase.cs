namespace Saxon.Hej.functions
{
    using System.Globalization;
    using ICU4N;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:upper-case: the Unicode full upper-case mapping, without language-specific rules (so "ß" becomes "SS").</summary>
    public class UpperCase : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return StringValue.makeStringValue(UChar.ToUpper(CultureInfo.InvariantCulture, stringArg(arguments[0]).ToString()));
        }
    }
}
