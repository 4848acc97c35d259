namespace Saxon.Ejava.math
{
    /// <summary>
    /// Java's arbitrary-precision integer class. The engine computes with
    /// System.Numerics.BigInteger, so no member is needed here; the type exists for the files that
    /// name it.
    /// </summary>
    public static class BigInteger
    {
    }
}
