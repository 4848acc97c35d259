namespace Saxon.Hej.functions.hof
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>fn:fold-left($seq, $zero, $f): $f applied to the accumulated value and each item in turn, starting from $zero.</summary>
    public class FoldLeftFn : FoldingFunction
    {
        /// <summary>
        /// additionalArguments holds $zero at 0 and $f at 1; the items of $seq arrive one at a time
        /// through processItem.
        /// </summary>
        public override Fold getFold(XPathContext context, params Sequence[] additionalArguments)
        {
            FunctionItem f = (FunctionItem)additionalArguments[1].head();
            return new FoldLeftFold(f, context, additionalArguments[0].materialize());
        }

        private sealed class FoldLeftFold : Fold
        {
            private readonly FunctionItem function;
            private readonly XPathContext context;
            private GroundedValue data;

            public FoldLeftFold(FunctionItem function, XPathContext context, GroundedValue zero)
            {
                this.function = function;
                this.context = context;
                data = zero;
            }

            public void processItem(Item item)
            {
                // $f gets the accumulator first and the item second; e.g. $zero 0, $f adding, over
                // (1, 2, 3): (0,1)→1, (1,2)→3, (3,3)→6. Materializing keeps the accumulator
                // grounded between steps.
                data = SystemFunction.dynamicCall(function, context, new Sequence[] { data, item }).materialize();
            }

            /// <summary>
            /// Never stops early: every item is folded in.
            /// </summary>
            public bool isFinished() => false;

            /// <summary>
            /// For an empty sequence this is $zero unchanged.
            /// </summary>
            public Sequence result() => data;
        }
    }
}
