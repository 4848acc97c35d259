using System;
using System.Text;


namespace Saxon.Ejava.text {
	/// <summary>
	/// This class contains the static method
	/// <see cref="normalize(string, Form)">Normalizer.normalize</see>,
	/// which returns a normalized version of a character sequence.
	/// </summary>
	public class Normalizer {

		/// <summary>The normalization form.</summary>
		/// <remarks>
		/// The normalization form,
		/// as defined in Unicode Standard Annex #15 UNICODE NORMALIZATION FORMS:
		/// (<c>http://www.unicode.org/unicode/reports/tr15/</c>)
		/// </remarks>
		public enum Form {

			/// <summary>Normalization Form C - Canonical Decomposition, followed by the replacement of sequences with their primary composites, if possible.</summary>
			NFC,

			/// <summary>Normalization Form D - Canonical Decomposition</summary>
			NFD,

			/// <summary>Normalization Form KC - Compatibility Decomposition, followed by the replacement of sequences with their primary composites, if possible.</summary>
			NFKC,

			/// <summary>Normalization Form KD - Compatibility Decomposition.</summary>
			NFKD
		}

		/// <summary>Normalize a string in the given form.</summary>
		/// <returns>The normalized string.</returns>
		public static string normalize(string str, Normalizer.Form form) {
            // A null str throws NullReferenceException before normalization. Invalid UTF-16, such
            // as a lone surrogate, makes string.Normalize throw ArgumentException.
            return str.Normalize(translate(form));
		}

        private static System.Text.NormalizationForm translate(Form form) {
            switch (form) {
                case Normalizer.Form.NFC:
		            return NormalizationForm.FormC;
	            case Normalizer.Form.NFD:
		            return NormalizationForm.FormD;
	            case Normalizer.Form.NFKC:
		            return NormalizationForm.FormKC;
                case Normalizer.Form.NFKD:
                    return System.Text.NormalizationForm.FormKD;
                // An undefined Form value, such as one cast from an int, falls back to NFC instead
                // of failing.
                default: return NormalizationForm.FormC;
            }
        }
    }
}
