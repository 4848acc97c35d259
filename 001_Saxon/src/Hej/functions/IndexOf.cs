namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:index-of($input, $search, $collation?): positions of the items equal (by eq) to the search value; incomparable items are skipped.</summary>
    public class IndexOf : CollatingFunctionFixed
    {
        /// <summary>The comparer for the fixed collation (the collation when none is passed as an argument).</summary>
        public AtomicComparer getAtomicComparer(XPathContext context)
        {
            return new GenericAtomicComparer(getStringCollator(), ValueComparison.LANGUAGE_VERSION, context);
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The collation is taken from the argument at index 2 when the call supplies one.
            AtomicComparer comparer = new GenericAtomicComparer(collatorArgument(arguments, 2, context), ValueComparison.LANGUAGE_VERSION, context);
            AtomicValue search = (AtomicValue)arguments[1].head();
            List<Item> result = new List<Item>();
            SequenceIterator iter = arguments[0].iterate();
            long position = 0;
            Item item;
            while ((item = iter.next()) != null)
            {
                // Positions are 1-based and count every item, including those skipped as
                // incomparable. For example, index-of((1, 'a', 1), 1) gives (1, 3).
                position++;
                bool equal;
                try
                {
                    equal = comparer.comparesEqual((AtomicValue)item, search);
                }
                catch (XPathException)
                {
                    // A comparison that raises an error, such as a number against a string, counts
                    // as unequal instead of failing the call.
                    equal = false;
                }
                if (equal)
                {
                    result.Add(Int64Value.makeIntegerValue(position));
                }
            }
            // If nothing matches, this is an empty sequence.
            return SequenceExtent.makeSequenceExtent(result);
        }

        public override string getStreamerName() => "IndexOf";
    }
}
