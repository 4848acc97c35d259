namespace Saxon.Ejava
{
    /// <summary>
    /// Java's XML character classes. The engine classifies XML characters through its own
    /// character data tables, so no member is needed here; the type exists for the files that
    /// name it.
    /// </summary>
    public static class XMLChar
    {
    }
}
