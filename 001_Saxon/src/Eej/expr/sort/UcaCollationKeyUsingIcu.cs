using System;
using ICU4N.Text;

namespace Saxon.Eej.expr.sort
{
    /// <summary>
    /// A UCA collation key implemented using the CollationKey class in ICU.
    /// For use by applications, a method getKey() is provided to return the inner CollationKey.
    /// </summary>
    public class UcaCollationKeyUsingIcu : Saxon.Ejava.text.CollationKey
    {

        private readonly CollationKey ucaKey;

        internal UcaCollationKeyUsingIcu(String source, byte[] key) : base(source)
        {

            // Wraps the given source string and precomputed sort key bytes in an ICU key, which is
            // used for comparison and hashing.
            ucaKey = new CollationKey(source, key);

        }

        /// <summary>
        /// Returns the ICU CollationKey that provides an interface
        /// to the underlying sort key.
        /// </summary>

        public CollationKey getKey()
        {
            return ucaKey;
        }

        /// <summary>
        /// Compare this key with another.
        /// </summary>

        public override int compareTo(Saxon.Ejava.text.CollationKey target)
        {
            // The target must also be a UcaCollationKeyUsingIcu. Any other key type causes an
            // InvalidCastException.
            return ucaKey.CompareTo(((UcaCollationKeyUsingIcu)target).getKey());
        }

        /// <summary>
        /// Get the key as a byte array
        /// </summary>
        /// <returns>byte array representing this key.</returns>

        public override byte[] toByteArray()
        {
            return ucaKey.ToByteArray();
        }

        public override int GetHashCode()
        {
            return ucaKey.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Equality and hashing both come from the ICU key, so they agree with each other.
            return obj is UcaCollationKeyUsingIcu && ucaKey.Equals(((UcaCollationKeyUsingIcu)obj).ucaKey);
        }


    }
}
