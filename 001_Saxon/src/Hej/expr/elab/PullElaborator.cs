namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>Base for elaborators of expressions evaluated naturally in pull mode: push and item evaluation read the iterator.</summary>
    public abstract class PullElaborator : Elaborator
    {
        public override PushEvaluator elaborateForPush()
        {
            Expression expr = getExpression();
            PullEvaluator pull = elaborateForPull();
            return (output, context) =>
            {
                SequenceIterator iter = pull(context);
                Item item;
                // Every item is pushed in order until the iterator returns null.
                while ((item = iter.next()) != null)
                {
                    output.append(item, expr.getLocation(), ReceiverOption.ALL_NAMESPACES);
                }
                return null;
            };
        }

        public override ItemEvaluator elaborateForItem()
        {
            PullEvaluator pull = elaborateForPull();
            return context =>
            {
                SequenceIterator iter = pull(context);
                // Only the first item is read, or null for an empty result. The iterator is closed
                // at once, so the rest is never evaluated through it.
                Item item = iter.next();
                iter.close();
                return item;
            };
        }
    }
}
