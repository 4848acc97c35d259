namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Hej.str;

    /// <summary>
    /// Writes a character as an HTML 4 named entity reference (such as <c>&amp;eacute;</c>) where
    /// one exists, and otherwise as a decimal or hexadecimal character reference.
    /// </summary>
    public class HTMLEntityReferenceGenerator : CharacterReferenceGenerator
    {
        /// <summary>
        /// These are shared instances. They differ only in the fallback used where no entity name
        /// exists.
        /// </summary>
        public static readonly HTMLEntityReferenceGenerator DECIMAL = new HTMLEntityReferenceGenerator(false);
        public static readonly HTMLEntityReferenceGenerator HEX = new HTMLEntityReferenceGenerator(true);

        private static readonly Dictionary<int, string> names = makeNames();

        private readonly bool hex;

        private HTMLEntityReferenceGenerator(bool hex)
        {
            this.hex = hex;
        }

        private static Dictionary<int, string> makeNames()
        {
            Dictionary<int, string> map = new Dictionary<int, string>();
            // The names are in code-point order from 160 onward. Inserting or removing one shifts
            // every later mapping.
            string[] latin1 = ("nbsp iexcl cent pound curren yen brvbar sect uml copy ordf laquo not shy reg macr deg plusmn "
                + "sup2 sup3 acute micro para middot cedil sup1 ordm raquo frac14 frac12 frac34 iquest Agrave Aacute Acirc "
                + "Atilde Auml Aring AElig Ccedil Egrave Eacute Ecirc Euml Igrave Iacute Icirc Iuml ETH Ntilde Ograve Oacute "
                + "Ocirc Otilde Ouml times Oslash Ugrave Uacute Ucirc Uuml Yacute THORN szlig agrave aacute acirc atilde auml "
                + "aring aelig ccedil egrave eacute ecirc euml igrave iacute icirc iuml eth ntilde ograve oacute ocirc otilde "
                + "ouml divide oslash ugrave uacute ucirc uuml yacute thorn yuml").Split(' ');
            for (int i = 0; i < latin1.Length; i++)
            {
                map[160 + i] = latin1[i];
            }
            // Capital letters start at 913 and small letters at 945, with the same offsets. The
            // "-" placeholder leaves one position with no name in both ranges.
            string[] greek = "Alpha Beta Gamma Delta Epsilon Zeta Eta Theta Iota Kappa Lambda Mu Nu Xi Omicron Pi Rho - Sigma Tau Upsilon Phi Chi Psi Omega".Split(' ');
            for (int i = 0; i < greek.Length; i++)
            {
                if (greek[i] != "-")
                {
                    map[913 + i] = greek[i];
                    map[945 + i] = greek[i].ToLowerInvariant();
                }
            }
            // This name is added separately because it has no capital counterpart in the list
            // above.
            map[962] = "sigmaf";
            string others = "338 OElig 339 oelig 352 Scaron 353 scaron 376 Yuml 402 fnof 710 circ 732 tilde 977 thetasym 978 upsih 982 piv "
                + "8194 ensp 8195 emsp 8201 thinsp 8204 zwnj 8205 zwj 8206 lrm 8207 rlm 8211 ndash 8212 mdash 8216 lsquo 8217 rsquo "
                + "8218 sbquo 8220 ldquo 8221 rdquo 8222 bdquo 8224 dagger 8225 Dagger 8226 bull 8230 hellip 8240 permil 8242 prime "
                + "8243 Prime 8249 lsaquo 8250 rsaquo 8254 oline 8260 frasl 8364 euro 8465 image 8472 weierp 8476 real 8482 trade "
                + "8501 alefsym 8592 larr 8593 uarr 8594 rarr 8595 darr 8596 harr 8629 crarr 8656 lArr 8657 uArr 8658 rArr 8659 dArr "
                + "8660 hArr 8704 forall 8706 part 8707 exist 8709 empty 8711 nabla 8712 isin 8713 notin 8715 ni 8719 prod 8721 sum "
                + "8722 minus 8727 lowast 8730 radic 8733 prop 8734 infin 8736 ang 8743 and 8744 or 8745 cap 8746 cup 8747 int "
                + "8756 there4 8764 sim 8773 cong 8776 asymp 8800 ne 8801 equiv 8804 le 8805 ge 8834 sub 8835 sup 8836 nsub "
                + "8838 sube 8839 supe 8853 oplus 8855 otimes 8869 perp 8901 sdot 8968 lceil 8969 rceil 8970 lfloor 8971 rfloor "
                + "9001 lang 9002 rang 9674 loz 9824 spades 9827 clubs 9829 hearts 9830 diams";
            // The string holds pairs of code point then name. The loop steps by two and reads
            // parts[i + 1], so the string must hold an even number of tokens.
            string[] parts = others.Split(' ');
            for (int i = 0; i < parts.Length; i += 2)
            {
                map[int.Parse(parts[i])] = parts[i + 1];
            }
            return map;
        }

        public void outputCharacterReference(int charval, UnicodeWriter writer)
        {
            // A name always wins over the numeric forms: 8364 gives &euro;.
            if (names.TryGetValue(charval, out string name))
            {
                writer.writeCodePoint('&');
                writer.write(name);
                writer.writeCodePoint(';');
            }
            else if (hex)
            {
                HexCharacterReferenceGenerator.THE_INSTANCE.outputCharacterReference(charval, writer);
            }
            else
            {
                // For example, 300 gives &#300;.
                writer.write("&#" + charval + ";");
            }
        }
    }
}
