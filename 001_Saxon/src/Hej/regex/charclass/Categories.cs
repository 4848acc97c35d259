namespace Saxon.Hej.regex.charclass
{
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The Unicode general categories usable in <c>\p{..}</c> and <c>\P{..}</c>, as character classes,
    /// taken from the .NET character database.
    /// </summary>
    public static class Categories
    {
        // Two-letter names in the order of System.Globalization.UnicodeCategory.
        private static readonly string[] NAMES = {
            "Lu", "Ll", "Lt", "Lm", "Lo", "Mn", "Mc", "Me", "Nd", "Nl", "No", "Zs", "Zl", "Zp", "Cc", "Cf",
            "Cs", "Co", "Pc", "Pd", "Ps", "Pe", "Pi", "Pf", "Po", "Sm", "Sc", "Sk", "So", "Cn"
        };

        private static Dictionary<string, CharacterClass> classes;

        private static Dictionary<string, CharacterClass> build()
        {
            List<int>[] bounds = new List<int>[NAMES.Length];
            for (int i = 0; i < bounds.Length; i++)
            {
                bounds[i] = new List<int>();
            }
            int current = -1, start = 0;
            for (int c = 0; c <= CharacterClass.MAX_CODEPOINT + 1; c++)
            {
                int cat = c > CharacterClass.MAX_CODEPOINT ? -1 : (int)CharUnicodeInfo.GetUnicodeCategory(c);
                if (cat != current)
                {
                    if (current >= 0)
                    {
                        bounds[current].Add(start);
                        bounds[current].Add(c - 1);
                    }
                    current = cat;
                    start = c;
                }
            }
            Dictionary<string, CharacterClass> map = new Dictionary<string, CharacterClass>();
            for (int i = 0; i < NAMES.Length; i++)
            {
                if (NAMES[i] != "Cs")
                {
                    CharacterClass cc = CharacterClass.fromRanges(bounds[i]);
                    map[NAMES[i]] = cc;
                    string major = NAMES[i].Substring(0, 1);
                    map[major] = map.TryGetValue(major, out CharacterClass sofar) ? sofar.union(cc) : cc;
                }
            }
            return map;
        }

        /// <summary>The class for a category name such as "Lu" or "L", or null if the name is not one.</summary>
        public static CharacterClass getCategory(string name)
        {
            if (classes == null)
            {
                classes = build();
            }
            return classes.TryGetValue(name, out CharacterClass cc) ? cc : null;
        }
    }
}
