using Saxon.Ejava.lang;

namespace Saxon.Hej.z
{
    /// <summary>The immutable empty set of ints.</summary>
    public class IntEmptySet : IntSet
    {
        /// <summary>
        /// One shared instance; the private constructor means every empty set got here is the same
        /// object.
        /// </summary>
        private static readonly IntEmptySet THE_INSTANCE = new IntEmptySet();

        private IntEmptySet()
        {
        }

        public static IntEmptySet getInstance()
        {
            return THE_INSTANCE;
        }

        public override int size()
        {
            return 0;
        }

        public override bool contains(int value)
        {
            return false;
        }

        /// <summary>
        /// Immutable; copy or union gives a mutable set instead.
        /// </summary>
        public override bool add(int value)
        {
            throw new UnsupportedOperationException("IntEmptySet is immutable");
        }

        public override IntIterator iterator()
        {
            return new IntArraySet.IntArrayIterator(new int[0], 0);
        }
    }
}
