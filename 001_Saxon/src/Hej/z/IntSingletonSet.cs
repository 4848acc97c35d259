using Saxon.Ejava.lang;

namespace Saxon.Hej.z
{
    /// <summary>An immutable set holding exactly one int.</summary>
    public class IntSingletonSet : IntSet
    {
        private readonly int value;

        public IntSingletonSet(int value)
        {
            this.value = value;
        }

        public override int size()
        {
            return 1;
        }

        public override bool contains(int value)
        {
            return this.value == value;
        }

        /// <summary>
        /// Immutable; copy or union returns a mutable set holding the value.
        /// </summary>
        public override bool add(int value)
        {
            throw new UnsupportedOperationException("IntSingletonSet is immutable");
        }

        public override IntIterator iterator()
        {
            return new IntArraySet.IntArrayIterator(new int[] { value }, 1);
        }
    }
}
