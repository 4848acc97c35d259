namespace Saxon.Hej.tree.iter
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// A focus whose current item and position are set by the caller rather than by reading a
    /// sequence, for evaluating expressions item by item (for example while streaming). It is
    /// never advanced by <c>next()</c>; the context size is not known.
    /// </summary>
    public class ManualIterator : FocusIterator, LookaheadIterator
    {
        private Item item;
        private int pos;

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

        public virtual bool supportsGetLength() => false;

        /// <summary>The context size is not available from a manual focus: a dynamic error.</summary>
        public virtual int getLength()
        {
            throw new XPathException("The context size (last()) is not available here", "XPDY0002");
        }
    }
}
