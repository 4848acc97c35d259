using System;
using System.Text;
using Saxon.Hej.z;
using Saxon.Ejava.util;

namespace Saxon.Hej.str
{
    /// <summary>
    /// A string held as a sequence of Unicode code points, so that a character above U+FFFF counts as one
    /// position, not two. Strings are equal, hash and compare by their code points, whatever their implementation.
    /// </summary>
    public abstract class UnicodeString
    {
        /// <summary>The number of code points.</summary>
        public abstract long length();

        /// <summary>The code point at a zero-based position.</summary>
        public abstract int codePointAt(long index);

        /// <summary>The code points from start (inclusive) to end (exclusive).</summary>
        public abstract UnicodeString substring(long start, long end);

        public UnicodeString substring(long start)
        {
            return substring(start, length());
        }

        /// <summary>The length as an int; fails if the string has more than int.MaxValue code points.</summary>
        public int length32()
        {
            long len = length();
            if (len > int.MaxValue)
            {
                throw new InvalidOperationException("String of " + len + " code points is too long for an int length");
            }
            return (int)len;
        }

        /// <summary>A cheap guess at the length, good enough to size a buffer.</summary>
        public virtual long estimatedLength()
        {
            return length();
        }

        public bool isEmpty()
        {
            return length() == 0;
        }

        public virtual IntIterator codePoints()
        {
            return new IndexedCodePoints(this);
        }

        /// <summary>The position of the first occurrence of a code point at or after from, or -1.</summary>
        public virtual long indexOf(int codePoint, long from)
        {
            long len = length();
            for (long i = Math.Max(from, 0); i < len; i++)
            {
                if (codePointAt(i) == codePoint)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>An equal string whose code points can be read by position cheaply.</summary>
        public virtual UnicodeString tidy()
        {
            return this;
        }

        /// <summary>An equal string in the most compact representation, holding no storage beyond its own code points.</summary>
        public virtual UnicodeString economize()
        {
            return compact(codePoints(), length32());
        }

        /// <summary>Builds the narrowest representation of count code points.</summary>
        internal static UnicodeString compact(IntIterator source, int count)
        {
            if (count == 0)
            {
                return EmptyUnicodeString.getInstance();
            }
            int[] cps = new int[count];
            int max = 0;
            for (int i = 0; i < count; i++)
            {
                cps[i] = source.next();
                max = Math.Max(max, cps[i]);
            }
            return compact(cps, count, max);
        }

        internal static UnicodeString compact(int[] cps, int count, int max)
        {
            if (count == 0)
            {
                return EmptyUnicodeString.getInstance();
            }
            if (max <= 0xFF)
            {
                byte[] bytes = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    bytes[i] = (byte)cps[i];
                }
                return new Twine8(bytes);
            }
            if (max <= 0xFFFF)
            {
                char[] chars = new char[count];
                for (int i = 0; i < count; i++)
                {
                    chars[i] = (char)cps[i];
                }
                return new Twine16(chars);
            }
            int[] copy = new int[count];
            Array.Copy(cps, copy, count);
            return new Twine24(copy);
        }

        /// <summary>Compares by code points, so U+10000 sorts after U+FFFF (unlike UTF-16 order).</summary>
        public int compareTo(UnicodeString other)
        {
            IntIterator a = codePoints();
            IntIterator b = other.codePoints();
            while (a.hasNext())
            {
                if (!b.hasNext())
                {
                    return 1;
                }
                int c = a.next().CompareTo(b.next());
                if (c != 0)
                {
                    return c;
                }
            }
            return b.hasNext() ? -1 : 0;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (!(obj is UnicodeString other) || other.length() != length())
            {
                return false;
            }
            IntIterator a = codePoints();
            IntIterator b = other.codePoints();
            while (a.hasNext())
            {
                if (a.next() != b.next())
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int h = 0;
            IntIterator it = codePoints();
            while (it.hasNext())
            {
                h = unchecked(31 * h + it.next());
            }
            return h;
        }

        /// <summary>The .NET string, with code points above U+FFFF as surrogate pairs.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder((int)Math.Min(estimatedLength(), int.MaxValue));
            IntIterator it = codePoints();
            while (it.hasNext())
            {
                appendCodePoint(sb, it.next());
            }
            return sb.ToString();
        }

        internal static void appendCodePoint(StringBuilder sb, int cp)
        {
            if (cp > 0xFFFF)
            {
                sb.Append(char.ConvertFromUtf32(cp));
            }
            else
            {
                sb.Append((char)cp);
            }
        }

        internal void checkRange(long start, long end)
        {
            if (start < 0 || end > length() || start > end)
            {
                throw new ArgumentOutOfRangeException(nameof(start), "substring(" + start + ", " + end + ") of a string of length " + length());
            }
        }

        private sealed class IndexedCodePoints : IntIterator
        {
            private readonly UnicodeString str;
            private readonly long len;
            private long pos;

            public IndexedCodePoints(UnicodeString str)
            {
                this.str = str;
                len = str.length();
            }

            public bool hasNext()
            {
                return pos < len;
            }

            public int next()
            {
                if (pos >= len)
                {
                    throw new NoSuchElementException("No more code points in the string");
                }
                return str.codePointAt(pos++);
            }
        }
    }
}
