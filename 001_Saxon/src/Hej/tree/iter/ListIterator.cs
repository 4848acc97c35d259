namespace Saxon.Hej.tree.iter
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>Iterators over the items of a list.</summary>
    public static class ListIterator
    {
        /// <summary>An iterator over the items of a list, which must not change while it is read.</summary>
        public class Of<T> : LookaheadIterator, LastPositionFinder, GroundedIterator where T : Item
        {
            /// <summary>
            /// The list is held, not copied, so changes made by the caller show through.
            /// </summary>
            private readonly IList<T> list;
            private int index;

            public Of(IList<T> list)
            {
                this.list = list;
            }

            public virtual Item next()
            {
                // Count is read on every call, so the end follows the list's size at that moment.
                if (index >= list.Count)
                {
                    return null;
                }
                return list[index++];
            }

            public bool supportsHasNext() => true;

            public virtual bool hasNext() => index < list.Count;

            public bool supportsGetLength() => true;

            /// <summary>
            /// The whole list, however many items have already been read.
            /// </summary>
            public virtual int getLength() => list.Count;

            public bool isActuallyGrounded() => true;

            public virtual GroundedValue materialize() => SequenceExtent.makeSequenceExtent(list);

            public virtual GroundedValue getResidue()
            {
                // Nothing read yet, so the residue is the whole list, with no copy made.
                if (index == 0)
                {
                    return materialize();
                }
                // With five items and two read, the residue holds the last three.
                List<T> rest = new List<T>(list.Count - index);
                for (int i = index; i < list.Count; i++)
                {
                    rest.Add(list[i]);
                }
                return SequenceExtent.makeSequenceExtent(rest);
            }
        }
    }
}
