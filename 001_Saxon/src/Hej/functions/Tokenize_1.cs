namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:tokenize with one argument: the whitespace-separated tokens of the input.</summary>
    public class Tokenize_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            List<Item> tokens = new List<Item>();
            // The input is split only on space, tab, LF and CR. Empty entries are dropped, so "  a
            // b " gives "a", "b", and whitespace-only input gives an empty sequence.
            foreach (string t in stringArg(arguments[0]).ToString().Split(new[] { ' ', '\t', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                tokens.Add(new StringValue(t));
            }
            return SequenceExtent.makeSequenceExtent(tokens);
        }
    }
}
