namespace Saxon.Hej.functions
{
    using System.Globalization;
    using ICU4N;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:lower-case: the Unicode full lower-case mapping, without language-specific rules.</summary>
    public class LowerCase : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The invariant culture excludes language-specific mappings, so the result never
            // depends on the current culture.
            return StringValue.makeStringValue(UChar.ToLower(CultureInfo.InvariantCulture, stringArg(arguments[0]).ToString()));
        }
    }
}
