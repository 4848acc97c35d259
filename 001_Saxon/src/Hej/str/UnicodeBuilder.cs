using System;
using System.Text;
using Saxon.Hej.z;

namespace Saxon.Hej.str
{
    /// <summary>Builds a <see cref="UnicodeString"/> by appending code points and strings; also usable as a consumer or writer.</summary>
    public class UnicodeBuilder : UniStringConsumer, UnicodeWriter
    {
        private int[] codes;
        private int count;
        private int max;

        public UnicodeBuilder() : this(16)
        {
        }

        public UnicodeBuilder(int capacity)
        {
            codes = new int[Math.Max(capacity, 1)];
        }

        /// <summary>Appends one code point (a char converts to its code point).</summary>
        public UnicodeBuilder append(int codePoint)
        {
            if (count == codes.Length)
            {
                Array.Resize(ref codes, count * 2);
            }
            codes[count++] = codePoint;
            max = Math.Max(max, codePoint);
            return this;
        }

        /// <summary>Appends a .NET string, joining its surrogate pairs.</summary>
        public UnicodeBuilder append(string chars)
        {
            return append(StringTool.codePoints(chars));
        }

        public UnicodeBuilder append(UnicodeString chars)
        {
            return append(chars.codePoints());
        }

        private UnicodeBuilder append(IntIterator it)
        {
            while (it.hasNext())
            {
                append(it.next());
            }
            return this;
        }

        public UnicodeBuilder accept(UnicodeString chars)
        {
            return append(chars);
        }

        UniStringConsumer UniStringConsumer.accept(UnicodeString chars)
        {
            return append(chars);
        }

        public void write(string chars)
        {
            append(chars);
        }

        public void writeCodePoint(int codePoint)
        {
            append(codePoint);
        }

        public bool isEmpty()
        {
            return count == 0;
        }

        public void clear()
        {
            count = 0;
            max = 0;
        }

        /// <summary>The content so far, in its most compact representation; later appends do not change it.</summary>
        public UnicodeString toUnicodeString()
        {
            return UnicodeString.compact(codes, count, max);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(count);
            for (int i = 0; i < count; i++)
            {
                UnicodeString.appendCodePoint(sb, codes[i]);
            }
            return sb.ToString();
        }
    }
}
