namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Limits of the 32-bit integer.
    /// </summary>
    public static class Integer
    {
        public const int MAX_VALUE = int.MaxValue;
    }
}
