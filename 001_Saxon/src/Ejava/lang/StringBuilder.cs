namespace Saxon.Ejava.lang
{
    /// <summary>
    /// A growable string with Java's method names, backed by System.Text.StringBuilder.
    /// </summary>
    public class StringBuilder
    {
        private readonly global::System.Text.StringBuilder sb;

        public StringBuilder()
        {
            sb = new global::System.Text.StringBuilder();
        }

        public StringBuilder(int capacity)
        {
            sb = new global::System.Text.StringBuilder(capacity);
        }

        public StringBuilder(string str)
        {
            sb = new global::System.Text.StringBuilder(str);
        }

        /// <summary>
        /// Appends the text, or "null" for a null string.
        /// </summary>
        public StringBuilder append(string str)
        {
            sb.Append(str ?? "null");
            return this;
        }

        public StringBuilder append(char c)
        {
            sb.Append(c);
            return this;
        }

        /// <summary>
        /// Appends the string form of the value: "null" for null, "true"/"false" for a boolean.
        /// </summary>
        public StringBuilder append(object obj)
        {
            sb.Append(obj switch { null => "null", bool b => b ? "true" : "false", _ => obj.ToString() });
            return this;
        }

        /// <summary>
        /// Appends len characters of str starting at offset.
        /// </summary>
        public StringBuilder append(char[] str, int offset, int len)
        {
            sb.Append(str, offset, len);
            return this;
        }

        /// <summary>
        /// Appends a Unicode code point, as a surrogate pair if it lies above U+FFFF.
        /// </summary>
        public StringBuilder appendCodePoint(int codePoint)
        {
            sb.Append(char.ConvertFromUtf32(codePoint));
            return this;
        }

        public int length() => sb.Length;

        public bool isEmpty() => sb.Length == 0;

        public char charAt(int index)
        {
            if (index < 0 || index >= sb.Length)
            {
                throw new global::System.IndexOutOfRangeException("index " + index + ", length " + sb.Length);
            }
            return sb[index];
        }

        /// <summary>
        /// Truncates to newLength characters, or pads with U+0000 up to it.
        /// </summary>
        public void setLength(int newLength)
        {
            sb.Length = newLength;
        }

        public StringBuilder deleteCharAt(int index)
        {
            if (index < 0 || index >= sb.Length)
            {
                throw new global::System.IndexOutOfRangeException("index " + index + ", length " + sb.Length);
            }
            sb.Remove(index, 1);
            return this;
        }

        public StringBuilder insert(int offset, string str)
        {
            sb.Insert(offset, str);
            return this;
        }

        /// <summary>
        /// Position of the first occurrence of str (compared ordinally), or -1.
        /// </summary>
        public int indexOf(string str) => sb.ToString().IndexOf(str, global::System.StringComparison.Ordinal);

        public override string ToString() => sb.ToString();
    }
}
