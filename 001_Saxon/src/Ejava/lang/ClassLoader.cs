namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Stands for the source from which classes are loaded by name. On .NET types come from the
    /// loaded assemblies, so a ClassLoader carries no state and callers may pass null.
    /// </summary>
    public class ClassLoader
    {
    }
}
