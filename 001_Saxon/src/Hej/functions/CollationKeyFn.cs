namespace Saxon.Hej.functions
{
    using System.Text;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:collation-key: an xs:base64Binary key that is equal for two strings exactly when they are equal under
    /// the function's collation. A collation whose keys are not binary (the codepoint collation) gives the UTF-8 form of its key.
    /// </summary>
    public class CollationKeyFn : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            AtomicValue key = getStringCollator().getCollationKey(stringArg(arguments[0])).asAtomic();
            return key as Base64BinaryValue ?? new Base64BinaryValue(Encoding.UTF8.GetBytes(key.getStringValue()));
        }
    }
}
