namespace Saxon.Hej.serialize.charcode
{
    using Saxon.Hej.z;

    /// <summary>Checks on sequences of characters held as UTF-16.</summary>
    public static class UTF16CharacterSet
    {
        /// <summary>The first code point that the checker rejects, or -1 if it accepts them all.</summary>
        public static int firstInvalidChar(IntIterator chars, IntPredicateProxy checker)
        {
            while (chars.hasNext())
            {
                int c = chars.next();
                if (!checker.test(c))
                {
                    return c;
                }
            }
            return -1;
        }
    }
}
