using System;
using System.Linq;


using Saxon.Ejava.lang;

namespace Saxon.Ejava.text {
	/// <summary>
	/// A CollationKey represents a String under the rules of a specific Collator object.
	/// </summary>
	/// <remarks>
	/// A CollationKey represents a String under the rules of a specific Collator object. Comparing
	/// two CollationKeys returns the relative order of the Strings they represent. Using
	/// <code>CollationKey</code>s to compare
	/// Strings is generally faster than using <code>Collator.compare</code>.
	/// Use <code>CollationKey</code>s when
	/// Strings need to be compared multiple times, such as when sorting them.
	/// <para />
	/// CollationKeys from different
	/// Collators can not be compared.
	/// </remarks>
	/// <seealso cref="Collator" />
	public abstract class CollationKey : Comparable<CollationKey> {

		/// <summary>Convert the key to a byte array.</summary>
		/// <returns>the key as an array of bytes.</returns>
		public abstract byte[] toByteArray();

		/// <summary>
		/// Compare this key to another.
		/// </summary>
		/// <param name="target">the key to compare to</param>
		/// <returns>0 if the two keys are equal, a negative number if this key is less than the target,
		/// or a positive number if this key is greater than the target.
		/// </returns>
		public abstract int compareTo(CollationKey target);

		/// <summary>
		/// The source string is ignored here; subclasses keep whatever they need to compare.
		/// </summary>
		public CollationKey(string source) {
            
        }
	}
}
