namespace Saxon.Hej.str
{
    /// <summary>Builds a compact <see cref="UnicodeString"/>; every append returns the builder to continue with.</summary>
    public sealed class TwineBuilder
    {
        /// <summary>
        /// All work is delegated; this class only gives chaining.
        /// </summary>
        private readonly UnicodeBuilder buffer;

        private TwineBuilder(int capacity)
        {
            buffer = new UnicodeBuilder(capacity);
        }

        public static TwineBuilder make(int capacity)
        {
            return new TwineBuilder(capacity);
        }

        public TwineBuilder append(int codePoint)
        {
            buffer.append(codePoint);
            return this;
        }

        public TwineBuilder append(string chars)
        {
            buffer.append(chars);
            return this;
        }

        public UnicodeString toUnicodeString()
        {
            return buffer.toUnicodeString();
        }
    }
}
