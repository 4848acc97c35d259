namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>
    /// A flat map over the focus of a context: the context's current iterator supplies the items;
    /// for each, the function is applied to the context (with that item as context item), and the
    /// resulting sequences are concatenated.
    /// </summary>
    public class ContextMappingIterator : SequenceIterator
    {
        private readonly FocusIterator @base;
        private readonly ContextMappingFunction action;
        private readonly XPathContext context;
        private SequenceIterator stepIterator;

        public ContextMappingIterator(ContextMappingFunction action, XPathContext context)
        {
            @base = context.getCurrentIterator();
            this.action = action;
            this.context = context;
        }

        public Item next()
        {
            while (true)
            {
                if (stepIterator != null)
                {
                    Item nextItem = stepIterator.next();
                    if (nextItem != null)
                    {
                        return nextItem;
                    }
                    stepIterator = null;
                }
                if (@base.next() == null)
                {
                    return null;
                }
                stepIterator = action(context);
            }
        }

        public void close()
        {
            stepIterator?.close();
            @base.close();
        }
    }
}
