namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:compare: -1, 0 or 1 as the first string sorts before, equal to or after the second under the function's collation; empty if either is empty.</summary>
    public class Compare : CollatingFunctionFixed
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item a = arguments[0].head();
            Item b = arguments[1].head();
            return a == null || b == null ? EmptySequence.getInstance()
                : Int64Value.makeIntegerValue(Math.Sign(getStringCollator().compareStrings(a.getUnicodeStringValue(), b.getUnicodeStringValue())));
        }
    }
}
