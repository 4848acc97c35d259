namespace Saxon.Hej.regex.charclass
{
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text;
    using System.Text.Unicode;

    /// <summary>
    /// The Unicode blocks usable in <c>\p{IsBlock}</c>. Names compare ignoring case, spaces, hyphens and
    /// underscores, so "Latin-1Supplement" and "Latin1Supplement" are the same block. The Basic Multilingual
    /// Plane blocks come from <see cref="UnicodeRanges"/>; the others, and the older names used by
    /// XML Schema 1.0, are listed here.
    /// </summary>
    public static class UnicodeBlocks
    {
        private static readonly object[] EXTRA = {
            "Greek", 0x370, 0x3FF,
            "CombiningMarksforSymbols", 0x20D0, 0x20FF,
            "HighSurrogates", 0xD800, 0xDB7F,
            "HighPrivateUseSurrogates", 0xDB80, 0xDBFF,
            "LowSurrogates", 0xDC00, 0xDFFF,
            "PrivateUseArea", 0xE000, 0xF8FF,
            "LinearBSyllabary", 0x10000, 0x1007F,
            "OldItalic", 0x10300, 0x1032F,
            "Gothic", 0x10330, 0x1034F,
            "Deseret", 0x10400, 0x1044F,
            "Cuneiform", 0x12000, 0x123FF,
            "EgyptianHieroglyphs", 0x13000, 0x1342F,
            "ByzantineMusicalSymbols", 0x1D000, 0x1D0FF,
            "MusicalSymbols", 0x1D100, 0x1D1FF,
            "MathematicalAlphanumericSymbols", 0x1D400, 0x1D7FF,
            "MahjongTiles", 0x1F000, 0x1F02F,
            "DominoTiles", 0x1F030, 0x1F09F,
            "PlayingCards", 0x1F0A0, 0x1F0FF,
            "MiscellaneousSymbolsandPictographs", 0x1F300, 0x1F5FF,
            "Emoticons", 0x1F600, 0x1F64F,
            "TransportandMapSymbols", 0x1F680, 0x1F6FF,
            "CJKUnifiedIdeographsExtensionB", 0x20000, 0x2A6DF,
            "CJKUnifiedIdeographsExtensionC", 0x2A700, 0x2B73F,
            "CJKUnifiedIdeographsExtensionD", 0x2B740, 0x2B81F,
            "CJKCompatibilityIdeographsSupplement", 0x2F800, 0x2FA1F,
            "Tags", 0xE0000, 0xE007F,
            "VariationSelectorsSupplement", 0xE0100, 0xE01EF,
            "SupplementaryPrivateUseAreaA", 0xF0000, 0xFFFFF,
            "SupplementaryPrivateUseAreaB", 0x100000, 0x10FFFF
        };

        private static Dictionary<string, CharacterClass> blocks;

        private static string normalize(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                if (c != ' ' && c != '-' && c != '_')
                {
                    sb.Append(char.ToLowerInvariant(c));
                }
            }
            return sb.ToString();
        }

        private static Dictionary<string, CharacterClass> build()
        {
            Dictionary<string, CharacterClass> map = new Dictionary<string, CharacterClass>();
            foreach (PropertyInfo p in typeof(UnicodeRanges).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                UnicodeRange r = (UnicodeRange)p.GetValue(null);
                if (r.Length > 0 && p.Name != "All")
                {
                    map[normalize(p.Name)] = CharacterClass.range(r.FirstCodePoint, r.FirstCodePoint + r.Length - 1);
                }
            }
            for (int i = 0; i < EXTRA.Length; i += 3)
            {
                map[normalize((string)EXTRA[i])] = CharacterClass.range((int)EXTRA[i + 1], (int)EXTRA[i + 2]);
            }
            // XML Schema 1.0 gives this name to the private use areas of all planes.
            map["privateuse"] = CharacterClass.fromRanges(new[] { 0xE000, 0xF8FF, 0xF0000, 0x10FFFF });
            return map;
        }

        /// <summary>The class for a block name (without the "Is" prefix), or null if the block is not known.</summary>
        public static CharacterClass getBlock(string name)
        {
            if (blocks == null)
            {
                blocks = build();
            }
            return blocks.TryGetValue(normalize(name), out CharacterClass cc) ? cc : null;
        }
    }
}
