namespace Saxon.Hej.expr.sort
{
    using Saxon.Ejava.text;
    using Saxon.Hej.value;

    /// <summary>A match key holding a collation key: equal when the collation keys are equal.</summary>
    public class CollationMatchKey : AtomicMatchKey, global::System.IComparable
    {
        private readonly CollationKey key;

        public CollationMatchKey(CollationKey key)
        {
            this.key = key;
        }

        /// <summary>
        /// The cast throws InvalidCastException when o is any other kind of match key.
        /// </summary>
        public int CompareTo(object o)
        {
            return key.compareTo(((CollationMatchKey)o).key);
        }

        public override bool Equals(object o)
        {
            return o is CollationMatchKey k && key.Equals(k.key);
        }

        /// <summary>
        /// The hash is taken from the key, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return key.GetHashCode();
        }

        /// <summary>
        /// The atomic form is the key's bytes as an xs:base64Binary value.
        /// </summary>
        public AtomicValue asAtomic()
        {
            return new Base64BinaryValue(key.toByteArray());
        }
    }
}
