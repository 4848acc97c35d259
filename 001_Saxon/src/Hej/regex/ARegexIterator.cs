namespace Saxon.Hej.regex
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// Iterates over the non-matching and matching substrings of an input, for a regex run by .NET.
    /// Zero-length non-matching substrings are skipped.
    /// </summary>
    public class ARegexIterator : RegexIterator
    {
        private readonly string input;
        private readonly int groupCount;
        private readonly int[] groupParents;
        private Match nextMatch;
        private Match current;
        private int position;

        /// <param name="first">the first match attempt on the input</param>
        /// <param name="groupParents">the group each group is nested in, or null to infer it from positions</param>
        public ARegexIterator(Match first, string input, int groupCount, int[] groupParents)
        {
            nextMatch = first.Success ? first : null;
            this.input = input;
            this.groupCount = groupCount;
            this.groupParents = groupParents;
        }

        public StringValue next()
        {
            // A match is returned only once position has reached its index. Until then the gap
            // before it is returned, so the calls alternate, e.g. "abXcd" with match "X" gives
            // "ab", "X", "cd", then null.
            if (nextMatch != null && nextMatch.Index == position)
            {
                current = nextMatch;
                position = current.Index + current.Length;
                // A zero-length match leaves position unchanged; NextMatch still moves past it, so
                // this cannot loop.
                nextMatch = current.NextMatch();
                if (!nextMatch.Success)
                {
                    nextMatch = null;
                }
                return new StringValue(StringView.tidy(current.Value));
            }
            current = null;
            // A zero-length match at the end was already returned above.
            if (position >= input.Length)
            {
                return null;
            }
            int end = nextMatch == null ? input.Length : nextMatch.Index;
            string text = input.Substring(position, end - position);
            position = end;
            return new StringValue(StringView.tidy(text));
        }

        public bool isMatching() => current != null;

        public int getNumberOfGroups() => groupCount;

        public UnicodeString getRegexGroup(int number)
        {
            if (current == null || number < 0 || number > groupCount)
            {
                return null;
            }
            Group g = current.Groups[number];
            // An unmatched group yields an empty string, but no current match or a bad number
            // yields null.
            return g.Success ? StringView.tidy(g.Value) : EmptyUnicodeString.getInstance();
        }

        public void processMatchingSubstring(RegexMatchHandler action)
        {
            int end = emitGroup(action, 0, current.Index, current.Index + current.Length);
            // Emits any text after the last child group.
            if (end < current.Index + current.Length)
            {
                action.characters(StringView.tidy(input.Substring(end, current.Index + current.Length - end)));
            }
        }

        // Emits the groups nested directly in group 'parent' (whose capture spans start..end) and the text
        // before each; returns the position reached.
        private int emitGroup(RegexMatchHandler action, int parent, int start, int end)
        {
            List<int> children = new List<int>();
            // Only groups numbered above parent are candidates as children.
            for (int n = parent + 1; n <= groupCount; n++)
            {
                Group g = current.Groups[n];
                if (g.Success && g.Index >= start && g.Index + g.Length <= end && isChildOf(n, parent, start, end))
                {
                    children.Add(n);
                }
            }
            // Groups are ordered by start; at equal starts the lower number (the outer group)
            // comes first.
            children.Sort((a, b) => current.Groups[a].Index != current.Groups[b].Index
                ? current.Groups[a].Index.CompareTo(current.Groups[b].Index) : a.CompareTo(b));
            int pos = start;
            foreach (int n in children)
            {
                Group g = current.Groups[n];
                // Skips a group whose start falls inside text already emitted for an earlier
                // sibling.
                if (g.Index < pos)
                {
                    continue;
                }
                if (g.Index > pos)
                {
                    action.characters(StringView.tidy(input.Substring(pos, g.Index - pos)));
                }
                action.onGroupStart(n);
                int reached = emitGroup(action, n, g.Index, g.Index + g.Length);
                if (reached < g.Index + g.Length)
                {
                    action.characters(StringView.tidy(input.Substring(reached, g.Index + g.Length - reached)));
                }
                action.onGroupEnd(n);
                pos = g.Index + g.Length;
            }
            return pos;
        }

        private bool isChildOf(int n, int parent, int start, int end)
        {
            if (groupParents != null)
            {
                return groupParents[n] == parent;
            }
            // Inferred nesting: n is not a direct child of parent if some group numbered between
            // them lies inside parent's span and encloses n. An empty group encloses only an empty
            // group.
            for (int p = parent + 1; p < n; p++)
            {
                Group g = current.Groups[p];
                Group c = current.Groups[n];
                if (g.Success && g.Index >= start && g.Index + g.Length <= end && g.Index <= c.Index
                    && c.Index + c.Length <= g.Index + g.Length && (g.Length > 0 || c.Length == 0))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
