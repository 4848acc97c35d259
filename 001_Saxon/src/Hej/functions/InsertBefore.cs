namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:insert-before($target, $position, $inserts).</summary>
    public class InsertBefore : SystemFunction
    {
        public override string getStreamerName() => "InsertBefore";

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NumericValue n = (NumericValue)arguments[1].head();
            long pos = n.longValue();
            // Positions below 1 insert at the start, and positions beyond the int range append at
            // the end. For example, 0 or -5 becomes 1.
            int position = pos < 1 ? 1 : pos > int.MaxValue ? int.MaxValue : (int)pos;
            return new LazySequence(new InsertIterator(arguments[0].iterate(), arguments[2].iterate(), position));
        }

        /// <summary>Delivers the items of a base iterator with another sequence inserted before the base item at a 1-based position (appended if the base is shorter).</summary>
        public class InsertIterator : SequenceIterator
        {
            private readonly SequenceIterator @base;
            private readonly SequenceIterator insert;
            private readonly int insertPosition;
            private int position = 0;
            private bool inserting;
            private bool inserted;

            public InsertIterator(SequenceIterator @base, SequenceIterator insert, int insertPosition)
            {
                this.@base = @base;
                this.insert = insert;
                // The clamp is repeated so that direct construction behaves the same as the
                // function.
                this.insertPosition = insertPosition < 1 ? 1 : insertPosition;
            }

            public Item next()
            {
                // position counts base items already delivered. Insertion starts just before the
                // base item whose 1-based position is insertPosition.
                if (!inserted && !inserting && position + 1 == insertPosition)
                {
                    inserting = true;
                }
                if (inserting)
                {
                    Item i = insert.next();
                    if (i != null)
                    {
                        return i;
                    }
                    // Once the inserts are exhausted, inserted stops them from ever being started
                    // again.
                    inserting = false;
                    inserted = true;
                }
                Item b = @base.next();
                if (b != null)
                {
                    position++;
                    return b;
                }
                // The base ended before reaching insertPosition, so the inserts are appended. For
                // example, a base of 2 items with position 5 delivers base, base, inserts.
                if (!inserted)
                {
                    inserted = true;
                    inserting = true;
                    // This recursion happens at most once, because inserted is now true.
                    return next();
                }
                return null;
            }

            public void close()
            {
                // Both iterators are closed, even when the inserts were never read.
                @base.close();
                insert.close();
            }
        }
    }
}
