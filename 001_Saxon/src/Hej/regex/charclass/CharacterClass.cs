namespace Saxon.Hej.regex.charclass
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// An immutable set of Unicode code points held as sorted, disjoint, non-adjacent inclusive ranges,
    /// with the set algebra a regex character class needs and its rendering as a .NET regex fragment
    /// that matches one whole code point (characters above U+FFFF as a surrogate pair).
    /// </summary>
    public sealed class CharacterClass
    {
        public const int MAX_CODEPOINT = 0x10FFFF;

        public static readonly CharacterClass EMPTY = new CharacterClass(new int[0]);
        public static readonly CharacterClass ALL = new CharacterClass(new[] { 0, MAX_CODEPOINT });

        // Pairs start,end,start,end... in ascending order.
        private readonly int[] ranges;

        /// <summary>
        /// Takes the array as its own and assumes it is already sorted, disjoint and non-adjacent;
        /// every public builder ensures that.
        /// </summary>
        private CharacterClass(int[] ranges)
        {
            this.ranges = ranges;
        }

        public static CharacterClass of(int codePoint) => new CharacterClass(new[] { codePoint, codePoint });

        public static CharacterClass range(int start, int end) => new CharacterClass(new[] { start, end });

        /// <summary>Builds a class from pairs of inclusive bounds given in any order, overlapping or not.</summary>
        public static CharacterClass fromRanges(IList<int> bounds)
        {
            // An odd trailing bound is ignored.
            int n = bounds.Count / 2;
            int[] order = new int[n];
            for (int i = 0; i < n; i++)
            {
                order[i] = i;
            }
            // Pairs are ordered by start only. The merge below keeps the larger end, so the order
            // among equal starts does not matter.
            Array.Sort(order, (a, b) => bounds[2 * a].CompareTo(bounds[2 * b]));
            List<int> result = new List<int>();
            foreach (int i in order)
            {
                int s = bounds[2 * i], e = bounds[2 * i + 1];
                // Adjacent ranges merge as well as overlapping ones: {1,5, 6,9} becomes {1,9},
                // which keeps the non-adjacent invariant.
                if (result.Count > 0 && s <= result[result.Count - 1] + 1)
                {
                    result[result.Count - 1] = Math.Max(result[result.Count - 1], e);
                }
                else
                {
                    result.Add(s);
                    result.Add(e);
                }
            }
            return new CharacterClass(result.ToArray());
        }

        /// <summary>The code points for which the predicate holds.</summary>
        public static CharacterClass fromPredicate(Func<int, bool> predicate)
        {
            List<int> bounds = new List<int>();
            int start = -1;
            // Runs one step past MAX_CODEPOINT so that a run reaching the last code point is still
            // closed. The predicate is called 1,114,112 times.
            for (int c = 0; c <= MAX_CODEPOINT + 1; c++)
            {
                bool member = c <= MAX_CODEPOINT && predicate(c);
                if (member && start < 0)
                {
                    start = c;
                }
                else if (!member && start >= 0)
                {
                    bounds.Add(start);
                    bounds.Add(c - 1);
                    start = -1;
                }
            }
            return new CharacterClass(bounds.ToArray());
        }

        public bool isEmpty() => ranges.Length == 0;

        public bool contains(int c)
        {
            int lo = 0, hi = ranges.Length / 2 - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) >> 1;
                if (c < ranges[2 * mid])
                {
                    hi = mid - 1;
                }
                else if (c > ranges[2 * mid + 1])
                {
                    lo = mid + 1;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        public CharacterClass union(CharacterClass other)
        {
            List<int> all = new List<int>(ranges);
            all.AddRange(other.ranges);
            return fromRanges(all);
        }

        public CharacterClass complement()
        {
            List<int> result = new List<int>();
            int next = 0;
            // {9,10, 13,13} gives {0,8, 11,12, 14,0x10FFFF}; EMPTY gives ALL and ALL gives EMPTY.
            for (int i = 0; i < ranges.Length; i += 2)
            {
                if (ranges[i] > next)
                {
                    result.Add(next);
                    result.Add(ranges[i] - 1);
                }
                next = ranges[i + 1] + 1;
            }
            if (next <= MAX_CODEPOINT)
            {
                result.Add(next);
                result.Add(MAX_CODEPOINT);
            }
            return new CharacterClass(result.ToArray());
        }

        /// <summary>
        /// De Morgan: A ∩ B = ¬(¬A ∪ ¬B).
        /// </summary>
        public CharacterClass intersect(CharacterClass other) => complement().union(other.complement()).complement();

        public CharacterClass subtract(CharacterClass other) => intersect(other.complement());

        private static List<int[]> casePairs;

        // Every (c, u) where u is the simple upper- or lower-case mapping of c and differs from it.
        private static List<int[]> getCasePairs()
        {
            if (casePairs == null)
            {
                List<int[]> pairs = new List<int[]>();
                for (int c = 0; c <= MAX_CODEPOINT; c++)
                {
                    // Surrogate code points are skipped, since a Rune cannot hold them.
                    if (c == 0xD800)
                    {
                        c = 0xE000;
                    }
                    System.Text.Rune r = new System.Text.Rune(c);
                    // Invariant mappings keep the result independent of the current culture.
                    int u = System.Text.Rune.ToUpperInvariant(r).Value;
                    int l = System.Text.Rune.ToLowerInvariant(r).Value;
                    if (u != c)
                    {
                        pairs.Add(new[] { c, u });
                    }
                    if (l != c)
                    {
                        pairs.Add(new[] { c, l });
                    }
                }
                casePairs = pairs;
            }
            return casePairs;
        }

        /// <summary>
        /// This class together with every character that has a case mapping to or from one of its members,
        /// as case-insensitive matching requires.
        /// </summary>
        public CharacterClass caseClosure()
        {
            List<int> extra = new List<int>(ranges);
            foreach (int[] p in getCasePairs())
            {
                // One step only: membership is tested against this class, not the growing result,
                // so a character related only through a partner's partner is not added.
                if (contains(p[0]) && !contains(p[1]))
                {
                    extra.Add(p[1]);
                    extra.Add(p[1]);
                }
                else if (contains(p[1]) && !contains(p[0]))
                {
                    extra.Add(p[0]);
                    extra.Add(p[0]);
                }
            }
            // Returns this same instance when no pair added anything.
            return extra.Count == ranges.Length ? this : fromRanges(extra);
        }

        /// <summary>
        /// A .NET regex fragment matching exactly one member of the class, as one UTF-16 unit or one surrogate
        /// pair; it can take a quantifier as it stands. Surrogate code points themselves are never matched.
        /// </summary>
        public string toRegex()
        {
            StringBuilder bmp = new StringBuilder();
            SortedDictionary<int, List<int>> lowsByHigh = new SortedDictionary<int, List<int>>();
            for (int i = 0; i < ranges.Length; i += 2)
            {
                int s = ranges[i], e = ranges[i + 1];
                if (s <= 0xFFFF)
                {
                    // The surrogate code points D800-DFFF are left out of the BMP part.
                    int be = Math.Min(e, 0xFFFF);
                    if (s < 0xD800)
                    {
                        appendRange(bmp, s, Math.Min(be, 0xD7FF));
                    }
                    if (be > 0xDFFF)
                    {
                        appendRange(bmp, Math.Max(s, 0xE000), be);
                    }
                    // Whatever lies above U+FFFF continues from U+10000. If e is within the BMP,
                    // the loop below does not run.
                    s = 0x10000;
                }
                for (int c = s; c <= e;)
                {
                    // Split by high surrogate, each block covering the 1024 code points that share
                    // one: U+1F600 has high D83D in a block ending at U+1F7FF.
                    int high = 0xD800 + ((c - 0x10000) >> 10);
                    int blockEnd = Math.Min(e, 0x10000 + ((high - 0xD800 + 1) << 10) - 1);
                    if (!lowsByHigh.TryGetValue(high, out List<int> lows))
                    {
                        lowsByHigh[high] = lows = new List<int>();
                    }
                    lows.Add(0xDC00 + ((c - 0x10000) & 0x3FF));
                    lows.Add(0xDC00 + ((blockEnd - 0x10000) & 0x3FF));
                    c = blockEnd + 1;
                }
            }
            List<string> alternatives = new List<string>();
            if (bmp.Length > 0)
            {
                alternatives.Add("[" + bmp + "]");
            }
            int runStart = -1, runEnd = -1;
            string runLows = null;
            foreach (KeyValuePair<int, List<int>> entry in lowsByHigh)
            {
                StringBuilder lows = new StringBuilder();
                for (int i = 0; i < entry.Value.Count; i += 2)
                {
                    appendRange(lows, entry.Value[i], entry.Value[i + 1]);
                }
                string l = lows.ToString();
                if (runLows == l && entry.Key == runEnd + 1)
                {
                    runEnd = entry.Key;
                    continue;
                }
                if (runLows != null)
                {
                    alternatives.Add(surrogateAlternative(runStart, runEnd, runLows));
                }
                runStart = runEnd = entry.Key;
                runLows = l;
            }
            if (runLows != null)
            {
                alternatives.Add(surrogateAlternative(runStart, runEnd, runLows));
            }
            if (alternatives.Count == 0)
            {
                // An empty class, as from [a-[a]], becomes a pattern that never matches.
                return "(?!)";
            }
            // A lone BMP class can stand bare. A lone surrogate alternative is still grouped so
            // that a quantifier covers both units.
            if (alternatives.Count == 1 && bmp.Length > 0)
            {
                return alternatives[0];
            }
            return "(?:" + string.Join("|", alternatives) + ")";
        }

        private static string surrogateAlternative(int highStart, int highEnd, string lows)
        {
            StringBuilder sb = new StringBuilder("[");
            appendRange(sb, highStart, highEnd);
            return sb.Append("][").Append(lows).Append(']').ToString();
        }

        private static void appendRange(StringBuilder sb, int start, int end)
        {
            sb.Append("\\u").Append(start.ToString("X4"));
            if (end > start)
            {
                sb.Append(end > start + 1 ? "-\\u" : "\\u").Append(end.ToString("X4"));
            }
        }
    }
}
