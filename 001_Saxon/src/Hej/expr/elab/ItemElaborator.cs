namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;

    /// <summary>Base for elaborators of expressions whose result is at most one item: pull and push evaluation wrap the item.</summary>
    public abstract class ItemElaborator : Elaborator
    {
        public override PullEvaluator elaborateForPull()
        {
            ItemEvaluator eval = elaborateForItem();
            return context =>
            {
                Item item = eval(context);
                // A null item becomes an empty iterator. Any other item becomes a one-item
                // iterator.
                return item == null ? EmptyIterator.INSTANCE : SingletonIterator.makeIterator(item);
            };
        }

        public override PushEvaluator elaborateForPush()
        {
            Expression expr = getExpression();
            ItemEvaluator eval = elaborateForItem();
            return (output, context) =>
            {
                Item item = eval(context);
                // Nothing is appended when the item is absent.
                if (item != null)
                {
                    output.append(item, expr.getLocation(), ReceiverOption.ALL_NAMESPACES);
                }
                return null;
            };
        }
    }
}
