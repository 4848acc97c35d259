namespace Saxon.Ejava.util
{
    /// <summary>
    /// Splits a string into tokens separated by any of a set of delimiter characters. Empty tokens
    /// are never returned; when returnDelims is true each delimiter is also returned as a token of
    /// one character.
    /// </summary>
    public class StringTokenizer
    {
        private readonly string str;
        private readonly string delimiters;
        private readonly bool returnDelims;
        private int position;

        public StringTokenizer(string str, string delim, bool returnDelims)
        {
            this.str = str;
            this.delimiters = delim;
            this.returnDelims = returnDelims;
        }

        public StringTokenizer(string str, string delim) : this(str, delim, false) { }

        private bool isDelimiter(int i) => delimiters.IndexOf(str[i]) >= 0;

        private int skipDelimiters(int i)
        {
            if (!returnDelims)
            {
                while (i < str.Length && isDelimiter(i))
                {
                    i++;
                }
            }
            return i;
        }

        private int scanToken(int i)
        {
            if (i < str.Length && isDelimiter(i))
            {
                return i + 1;
            }
            while (i < str.Length && !isDelimiter(i))
            {
                i++;
            }
            return i;
        }

        public bool hasMoreTokens() => skipDelimiters(position) < str.Length;

        /// <summary>
        /// The next token; throws NoSuchElementException when there is none.
        /// </summary>
        public string nextToken()
        {
            int start = skipDelimiters(position);
            if (start >= str.Length)
            {
                throw new NoSuchElementException();
            }
            position = scanToken(start);
            return str.Substring(start, position - start);
        }

        /// <summary>
        /// The number of tokens still to come, without moving past them.
        /// </summary>
        public int countTokens()
        {
            int count = 0;
            for (int i = skipDelimiters(position); i < str.Length; i = skipDelimiters(scanToken(i)))
            {
                count++;
            }
            return count;
        }
    }
}
