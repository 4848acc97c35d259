using System;

namespace Saxon.Ejava.nio.file
{
    /// <summary>
    /// A file system path, as obtained from a <c>File</c>.
    /// </summary>
    public class Path
    {
        private readonly string path;

        internal Path(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The absolute "file" URI of the path; a Windows UNC path \\host\share\x gives file://host/share/x.
        /// </summary>
        public Uri toUri() => new Uri(System.IO.Path.GetFullPath(path));
    }
}
