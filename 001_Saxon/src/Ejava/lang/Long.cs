namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Java's 64-bit integer class. The engine computes with C# long, so no member is needed here;
    /// the type exists for the files that name it.
    /// </summary>
    public static class Long
    {
    }
}
