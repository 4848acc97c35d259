namespace Saxon.Hej.lib
{
    using System.IO;
    using Saxon.Ejava.lang;

    /// <summary>Finds types and resources by name and makes instances of them, as the platform allows.</summary>
    public interface IDynamicLoader
    {
        void setClassLoader(ClassLoader classLoader);

        /// <summary>The type with this name; traceOut, if not null, receives messages about the search.</summary>
        global::System.Type getClass(string className, Logger traceOut, ClassLoader classLoader);

        object getInstance(string className, ClassLoader classLoader);

        object getInstance(string className, Logger traceOut, ClassLoader classLoader);

        Stream getResourceAsStream(string name);
    }
}
