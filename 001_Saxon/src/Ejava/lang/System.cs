using System.IO;
using System.Runtime.CompilerServices;

namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Process-wide services: the clock, system properties, array copying and identity hashes.
    /// </summary>
    public static class System
    {
        /// <summary>
        /// Milliseconds since 1970-01-01T00:00:00Z.
        /// </summary>
        public static long currentTimeMillis() => global::System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>
        /// Returns the value of a system property, or null for a property that is not known.
        /// </summary>
        public static string getProperty(string key)
        {
            switch (key)
            {
                case "file.separator": return Path.DirectorySeparatorChar.ToString();
                case "line.separator": return global::System.Environment.NewLine;
                case "java.io.tmpdir": return Path.GetTempPath();
                default: return null;
            }
        }

        /// <summary>
        /// Copies length elements; overlapping ranges in the same array are copied as if through a
        /// temporary array.
        /// </summary>
        public static void arraycopy(global::System.Array src, int srcPos, global::System.Array dest, int destPos, int length)
        {
            global::System.Array.Copy(src, srcPos, dest, destPos, length);
        }

        /// <summary>
        /// The hash code an object would have without any override of GetHashCode.
        /// </summary>
        public static int identityHashCode(object x) => RuntimeHelpers.GetHashCode(x);
    }
}
