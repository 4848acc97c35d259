namespace Saxon.Hej.functions
{
    using System.Text;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:normalize-unicode: the string in Unicode normalization form NFC (the default), NFD, NFKC or NFKD; unchanged for a zero-length form.</summary>
    public class NormalizeUnicode : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString s = stringArg(arguments[0]);
            // The form name is trimmed and upper-cased, so " nfc " selects NFC.
            string name = arguments.Length == 1 ? "NFC" : Whitespace.trim(stringArg(arguments[1]).ToString()).ToUpperInvariant();
            NormalizationForm form;
            switch (name)
            {
                // A name that is empty after trimming returns the input unchanged.
                case "": return StringValue.makeStringValue(s);
                case "NFC": form = NormalizationForm.FormC; break;
                case "NFD": form = NormalizationForm.FormD; break;
                case "NFKC": form = NormalizationForm.FormKC; break;
                case "NFKD": form = NormalizationForm.FormKD; break;
                // Any other name, such as FULLY-NORMALIZED, raises FOCH0003.
                default: throw new XPathException("Normalization form " + name + " is not supported", "FOCH0003", context);
            }
            return StringValue.makeStringValue(s.ToString().Normalize(form));
        }
    }
}
