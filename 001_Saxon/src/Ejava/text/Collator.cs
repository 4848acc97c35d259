using System.Collections;

namespace Saxon.Ejava.text {
    /// <summary>
    /// The Collator class allows comparing strings.
    /// 
    /// In practice for this project, we only implement the overwhelming majority case of case insensitive string comparison.
    /// 
    /// Here we wire it directly to the current locale case insensitive comparison.
    /// </summary>
	public class Collator {

		/// <summary>
		/// Get a case insensitive comparer.
		/// </summary>
		/// <remarks>Get a case insensitive comparer.</remarks>
		/// <returns>A case insensitive comparer for the current culture.</returns>
		public static IComparer getInstance() {
            // CaseInsensitiveComparer captures CurrentCulture when constructed, so a later culture
            // change does not affect an instance already returned.
            return new CaseInsensitiveComparer();
		}
    }
}
