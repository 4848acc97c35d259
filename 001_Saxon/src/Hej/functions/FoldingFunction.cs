namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>A function that reads its first argument once, item by item, through a <see cref="Fold"/>.</summary>
    public abstract class FoldingFunction : SystemFunction
    {
        /// <summary>A new fold, given the values of the arguments after the first.</summary>
        public abstract Fold getFold(XPathContext context, params Sequence[] additionalArguments);

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Sequence[] rest = new Sequence[arguments.Length - 1];
            Array.Copy(arguments, 1, rest, 0, rest.Length);
            Fold fold = getFold(context, rest);
            SequenceIterator iter = arguments[0].iterate();
            Item item;
            while (!fold.isFinished() && (item = iter.next()) != null)
            {
                fold.processItem(item);
            }
            iter.close();
            return fold.result();
        }

        public override string getStreamerName() => "Fold";
    }
}
