using System;
using System.Linq;
using System.Text;


using J2N.Text;


namespace Saxon.Ejava.text {
/// <summary>
/// A key is just its source string, so two keys compare and hash exactly as the strings do.
/// </summary>
public class CollationKeyUsingCSharp : CollationKey   {

     private readonly string key;

    /// <summary>
    /// The source is stored unchanged; no culture-specific sort key is computed up front.
    /// </summary>
    internal CollationKeyUsingCSharp(string source) : base(source) {
        this.key = source;
    }

	/// <summary>Returns the string this key was built from.</summary>
	public string getKey() {
        return key;
    }

	/// <summary>
	/// Compare this key to another.
	/// </summary>
	/// <param name="target">the key to compare to</param>
	/// <returns>0 if the two keys are equal, a negative number if this key is less than the target,
	/// or a positive number if this key is greater than the target, using the string comparison
	/// of the current culture.
	/// </returns>
	public override int compareTo(CollationKey target) {
        // Throws InvalidCastException if the target comes from another CollationKey subclass, and
        // a null key reference throws NullReferenceException. The comparison uses the current
        // culture at call time, not when the key was made.
        return key.CompareTo(((CollationKeyUsingCSharp) target).getKey());
    }
    

	/// <summary>Convert the key to a byte array.</summary>
	/// <remarks>
	/// Convert the key to a byte array in UTF-16 little-endian encoding. The
	/// returned bytes are not terminated by an extra zero byte.
	/// </remarks>
	/// <returns>the key as an array of bytes</returns>
	public override byte[] toByteArray() {
        // Encoding.Unicode is UTF-16 little-endian, so each char gives two bytes: "ab" becomes 61
        // 00 62 00.
        return key.GetBytes(System.Text.Encoding.Unicode);
    }

    // delagate hash code calculations back to the string associated with this collation key
    public override int GetHashCode() {
        return key.GetHashCode();
    }

    /// <summary>
    /// Equality is ordinal, while compareTo is culture-based, so two keys may compare as 0 yet not
    /// be Equals.
    /// </summary>
    public override bool Equals(object obj) {
        return obj is CollationKeyUsingCSharp && this.key.Equals(((CollationKeyUsingCSharp) obj).key);
    }

    

}

}
