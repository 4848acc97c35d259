namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>
    /// Delivers the items of a sequence that satisfy a predicate. The base must be the current
    /// (focus) iterator of the context, so that the predicate sees each item as the context item.
    /// </summary>
    public class FilterIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private readonly Expression filter;
        private readonly XPathContext filterContext;

        public FilterIterator(SequenceIterator @base, Expression filter, XPathContext context)
        {
            this.@base = @base;
            this.filter = filter;
            filterContext = context;
        }

        public Item next()
        {
            Item item;
            while ((item = @base.next()) != null)
            {
                if (testPredicateValue(filter.iterate(filterContext), filterContext.getCurrentIterator().position(), filter))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Whether a predicate value selects the item at the given position: a single number selects
        /// it if equal to the position; any other value by its effective boolean value (FORG0006 for
        /// two or more numbers).
        /// </summary>
        public static bool testPredicateValue(SequenceIterator iterator, long position, Expression filter)
        {
            Item first = iterator.next();
            if (first is NumericValue n)
            {
                if (iterator.next() != null)
                {
                    throw new XPathException("Effective boolean value is not defined for a sequence of two or more numbers", "FORG0006")
                        .withLocation(filter.getLocation());
                }
                return n.compareTo(position) == 0;
            }
            return first != null && ExpressionTool.effectiveBooleanValue(new PrependIterator(first, iterator));
        }

        public void close()
        {
            @base.close();
        }
    }
}
