namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Java's reference-object facilities (weak and soft references). The engine uses .NET's
    /// WeakReference directly, so no member is needed here; the type exists for the files that
    /// name it.
    /// </summary>
    public static class Ref
    {
    }
}
