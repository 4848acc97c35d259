namespace Saxon.Hej.functions.hof
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:filter($seq, $f): the items of $seq, in order, for which $f returns true (given, in 4.0, the item and its position).</summary>
    public class FilterFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            FunctionItem f = (FunctionItem)arguments[1].head();
            // the 4.0 signature gives the predicate the position too
            Sequence[] args = new Sequence[f.getArity() > 1 ? 2 : 1];
            SequenceIterator iter = new PositionalFilterIterator(arguments[0].iterate(), (item, pos) =>
            {
                args[0] = item;
                if (args.Length > 1)
                {
                    args[1] = Int64Value.makeIntegerValue(pos);
                }
                return test(f, context, args);
            });
            return SequenceTool.toGroundedValue(iter);
        }

        /// <summary>Calls a predicate: its result must be a single xs:boolean (XPTY0004 otherwise).</summary>
        public static bool test(FunctionItem f, XPathContext context, Sequence[] args)
        {
            GroundedValue r = dynamicCall(f, context, args).materialize();
            if (r.getLength() != 1 || !(r.head() is BooleanValue b))
            {
                throw new XPathException("The result of the predicate " + f.getDescription() + " must be a single xs:boolean, not " + Err.depictSequence(r), "XPTY0004");
            }
            return b.getBooleanValue();
        }

        public override string getStreamerName() => "FilterFn";

        /// <summary>Decides whether to keep an item, given it and its position (counting from one).</summary>
        public delegate bool PositionalPredicate(Item item, int position);

        /// <summary>Delivers the items of a base iterator that a predicate of item and position accepts.</summary>
        public class PositionalFilterIterator : SequenceIterator
        {
            private readonly SequenceIterator @base;
            private readonly PositionalPredicate predicate;
            private int position;

            public PositionalFilterIterator(SequenceIterator @base, PositionalPredicate predicate)
            {
                this.@base = @base;
                this.predicate = predicate;
            }

            public Item next()
            {
                Item item;
                while ((item = @base.next()) != null)
                {
                    if (predicate(item, ++position))
                    {
                        return item;
                    }
                }
                return null;
            }

            public void close() => @base.close();
        }
    }
}
