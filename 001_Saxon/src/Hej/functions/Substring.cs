namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:substring with two or three arguments: the characters at positions p (counting code points
    /// from 1) with round(start) &lt;= p &lt; round(start) + round(length); NaN and infinite bounds compare as doubles.
    /// </summary>
    public class Substring : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString s = stringArg(arguments[0]);
            double start = round(arguments[1]);
            double end = arguments.Length == 2 ? double.PositiveInfinity : start + round(arguments[2]);
            double from = Math.Max(start, 1);
            double to = Math.Min(end, s.length() + 1);
            // comparisons with NaN are false, so a NaN bound gives the empty string
            return !(from < to) ? StringValue.EMPTY_STRING : StringValue.makeStringValue(s.substring((long)from - 1, (long)to - 1));
        }

        private static double round(Sequence arg)
        {
            double d = ((NumericValue)arg.head()).getDoubleValue();
            return Math.Floor(d + 0.5);
        }
    }
}
