using Saxon.Hej.z;

namespace Saxon.Hej.str
{
    /// <summary>
    /// A view of a .NET string as code points: a surrogate pair counts as one code point (a lone surrogate
    /// as one of its own). Reading by position first decodes the string once.
    /// </summary>
    public class StringView : UnicodeString
    {
        private readonly string value;
        private UnicodeString indexed;

        private StringView(string value)
        {
            this.value = value;
        }

        public static StringView of(string value)
        {
            return new StringView(value);
        }

        public static StringView wrap(string value)
        {
            return new StringView(value);
        }

        /// <summary>The code points of a .NET string in their most compact representation.</summary>
        public static UnicodeString tidy(string value)
        {
            return new StringView(value).tidy();
        }

        private UnicodeString indexedForm()
        {
            if (indexed == null)
            {
                bool bmp = true;
                foreach (char c in value)
                {
                    if (char.IsSurrogate(c))
                    {
                        bmp = false;
                        break;
                    }
                }
                indexed = bmp ? BMPString.of(value) : compact(codePoints(), countCodePoints());
            }
            return indexed;
        }

        private int countCodePoints()
        {
            int n = 0;
            IntIterator it = codePoints();
            while (it.hasNext())
            {
                it.next();
                n++;
            }
            return n;
        }

        public override long length()
        {
            return indexedForm().length();
        }

        public override long estimatedLength()
        {
            return value.Length;
        }

        public override int codePointAt(long index)
        {
            return indexedForm().codePointAt(index);
        }

        public override UnicodeString substring(long start, long end)
        {
            return indexedForm().substring(start, end);
        }

        public override long indexOf(int codePoint, long from)
        {
            return indexedForm().indexOf(codePoint, from);
        }

        public override IntIterator codePoints()
        {
            return StringTool.codePoints(value);
        }

        public override UnicodeString tidy()
        {
            return economize();
        }

        public override string ToString()
        {
            return value;
        }
    }
}
