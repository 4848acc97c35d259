namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// A focus whose current item and position are set by the caller rather than by reading a
    /// sequence, for evaluating expressions item by item (for example while streaming). It is
    /// never advanced by <c>next()</c>; the context size is known only if a length finder is supplied.
    /// </summary>
    public class ManualIterator : FocusIterator, LookaheadIterator
    {
        private Item item;
        private int pos;
        private global::System.Func<int> lengthFinder;

        public ManualIterator()
        {
        }

        public ManualIterator(Item value) : this(value, 1)
        {
        }

        public ManualIterator(Item value, int position)
        {
            item = value;
            pos = position;
        }

        public virtual void setContextItem(Item value)
        {
            item = value;
        }

        public virtual void setPosition(int position)
        {
            pos = position;
        }

        public virtual void incrementPosition()
        {
            pos++;
        }

        /// <summary>Always null: the items are supplied with <c>setContextItem</c>.</summary>
        public virtual Item next()
        {
            return null;
        }

        public virtual bool supportsHasNext() => true;

        public virtual bool hasNext() => false;

        public virtual Item current() => item;

        public virtual int position() => pos;

        /// <summary>Supply the context size (last()), computed when asked for.</summary>
        public void setLengthFinder(global::System.Func<int> finder)
        {
            lengthFinder = finder;
        }

        public virtual bool supportsGetLength() => lengthFinder != null;

        /// <summary>The context size from the length finder; without one it is not available: a dynamic error.</summary>
        public virtual int getLength()
        {
            return lengthFinder != null ? lengthFinder() : throw new XPathException("The context size (last()) is not available here", "XPDY0002");
        }
    }
}
