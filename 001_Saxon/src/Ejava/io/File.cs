using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Saxon.Ejava.lang;
using IOFile = System.IO.File;

namespace Saxon.Ejava.io
{
    /// <summary>
    /// A file or directory path name, with the file system queries and operations made on it.
    /// The path is kept as given, with repeated and trailing separators removed.
    /// </summary>
    public class File
    {
        /// <summary>The platform's name separator, as a string.</summary>
        public static readonly string separator = Path.DirectorySeparatorChar.ToString();

        private static readonly List<string> toDeleteOnExit = new List<string>();

        private readonly string path;

        public File(string pathname)
        {
            path = normalize(pathname ?? throw new NullPointerException());
        }

        public File(string parent, string child)
        {
            if (child == null) {
                throw new NullPointerException();
            }
            path = normalize(parent == null ? child : parent + separator + child);
        }

        public File(File parent, string child) : this(parent?.path, child) { }

        /// <summary>The file named by an absolute "file" URI, which may have no query or fragment.</summary>
        public File(Uri uri)
        {
            if (!uri.IsAbsoluteUri || !uri.IsFile) {
                throw new IllegalArgumentException("URI scheme is not \"file\"");
            }
            if (uri.Query.Length != 0 || uri.Fragment.Length != 0) {
                throw new IllegalArgumentException("URI has a query or fragment component");
            }
            path = normalize(uri.LocalPath);
        }

        private static string normalize(string p)
        {
            char sep = Path.DirectorySeparatorChar;
            if (sep == '\\') {
                p = p.Replace('/', '\\');
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(p.Length);
            for (int i = 0; i < p.Length; i++) {
                // A leading double separator on Windows starts a UNC path, so it is kept.
                if (p[i] == sep && sb.Length > 0 && sb[sb.Length - 1] == sep && !(sep == '\\' && i == 1)) {
                    continue;
                }
                sb.Append(p[i]);
            }
            while (sb.Length > 1 && sb[sb.Length - 1] == sep && Path.GetPathRoot(sb.ToString()) != sb.ToString()) {
                sb.Length--;
            }
            return sb.ToString();
        }

        public string getPath() => path;

        public string getName() => path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar) + 1);

        /// <summary>The path without its last name, or null if there is none.</summary>
        public string getParent()
        {
            int prefix = Path.GetPathRoot(path)?.Length ?? 0;
            int index = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (index < prefix) {
                return prefix > 0 && path.Length > prefix ? path.Substring(0, prefix) : null;
            }
            return path.Substring(0, index);
        }

        public File getParentFile()
        {
            string parent = getParent();
            return parent == null ? null : new File(parent);
        }

        public bool isAbsolute() => Path.IsPathFullyQualified(path);

        public string getAbsolutePath() => isAbsolute() ? path : normalize(Path.GetFullPath(path));

        /// <summary>
        /// The absolute path with "." and ".." steps removed and symbolic links resolved.
        /// </summary>
        public string getCanonicalPath()
        {
            string full = normalize(Path.GetFullPath(path));
            string root = Path.GetPathRoot(full);
            string result = root;
            foreach (string name in full.Substring(root.Length).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries)) {
                result = Path.Join(result, name);
                FileSystemInfo info = Directory.Exists(result) ? new DirectoryInfo(result) : new FileInfo(result);
                if (info.Exists && info.LinkTarget != null) {
                    result = info.ResolveLinkTarget(true).FullName;
                }
            }
            return normalize(result);
        }

        public File getCanonicalFile() => new File(getCanonicalPath());

        public bool exists() => IOFile.Exists(path) || Directory.Exists(path);

        public bool isDirectory() => Directory.Exists(path);

        public bool isFile() => IOFile.Exists(path);

        /// <summary>Milliseconds since 1970 of the last change, or 0 if the file does not exist.</summary>
        public long lastModified()
        {
            if (!exists()) {
                return 0;
            }
            DateTime t = isDirectory() ? Directory.GetLastWriteTimeUtc(path) : IOFile.GetLastWriteTimeUtc(path);
            return new DateTimeOffset(t).ToUnixTimeMilliseconds();
        }

        /// <summary>The size in bytes of a file, or 0 if it is not an existing file.</summary>
        public long length() => isFile() ? new FileInfo(path).Length : 0;

        /// <summary>The names of the entries of this directory, or null if it is not a readable directory.</summary>
        public string[] list()
        {
            try {
                return isDirectory() ? Directory.EnumerateFileSystemEntries(path).Select(Path.GetFileName).ToArray() : null;
            } catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) {
                return null;
            }
        }

        public File[] listFiles() => listFiles(null);

        /// <summary>The entries of this directory that the filter accepts (all if it is null), or null if it is not a readable directory.</summary>
        public File[] listFiles(FilenameFilter filter) =>
            list()?.Where(name => filter == null || filter.accept(this, name)).Select(name => new File(this, name)).ToArray();

        /// <summary>Deletes the file, or the directory if it is empty; false if nothing was deleted.</summary>
        public bool delete()
        {
            try {
                if (Directory.Exists(path)) {
                    Directory.Delete(path);
                    return true;
                }
                if (IOFile.Exists(path)) {
                    IOFile.Delete(path);
                    return true;
                }
            } catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) {
            }
            return false;
        }

        /// <summary>Asks for the file or empty directory to be deleted when the process exits, latest request first.</summary>
        public void deleteOnExit()
        {
            lock (toDeleteOnExit) {
                if (toDeleteOnExit.Count == 0) {
                    AppDomain.CurrentDomain.ProcessExit += (sender, args) => {
                        lock (toDeleteOnExit) {
                            for (int i = toDeleteOnExit.Count - 1; i >= 0; i--) {
                                new File(toDeleteOnExit[i]).delete();
                            }
                        }
                    };
                }
                toDeleteOnExit.Add(getAbsolutePath());
            }
        }

        /// <summary>Creates this directory if its parent exists; false if it was not created.</summary>
        public bool mkdir()
        {
            string parent = new File(getAbsolutePath()).getParent();
            return !exists() && (parent == null || Directory.Exists(parent)) && mkdirs();
        }

        /// <summary>Creates this directory and any missing parents; false if it was not created.</summary>
        public bool mkdirs()
        {
            if (exists()) {
                return false;
            }
            try {
                Directory.CreateDirectory(path);
                return true;
            } catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) {
                return false;
            }
        }

        /// <summary>Moves the file or directory to the destination path, replacing a file there; false on failure.</summary>
        public bool renameTo(File dest)
        {
            try {
                if (Directory.Exists(path)) {
                    Directory.Move(path, dest.path);
                } else {
                    IOFile.Move(path, dest.path, true);
                }
                return true;
            } catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is ArgumentException) {
                return false;
            }
        }

        public Saxon.Ejava.nio.file.Path toPath() => new Saxon.Ejava.nio.file.Path(path);

        /// <summary>The absolute "file" URI of this path, ending with "/" if it names a directory.</summary>
        public Uri toURI()
        {
            string abs = getAbsolutePath();
            if (isDirectory() && !abs.EndsWith(separator)) {
                abs += separator;
            }
            return new Uri(abs);
        }

        /// <summary>Copies the content of one file to another, replacing the target if it exists.</summary>
        public static void copyFile(File from, File to)
        {
            IOFile.Copy(from.path, to.path, true);
        }

        public static File createTempFile(string prefix, string suffix) => createTempFile(prefix, suffix, null);

        /// <summary>
        /// Creates a new empty file in the directory (the system's temporary directory if null), named by
        /// the prefix, a random number and the suffix (".tmp" if null).
        /// </summary>
        public static File createTempFile(string prefix, string suffix, File directory)
        {
            string dir = directory == null ? Path.GetTempPath() : directory.path;
            while (true) {
                File f = new File(dir, prefix + Random.Shared.NextInt64() + (suffix ?? ".tmp"));
                try {
                    new FileStream(f.path, FileMode.CreateNew).Dispose();
                    return f;
                } catch (System.IO.IOException) when (f.exists()) {
                }
            }
        }

        /// <summary>
        /// Opens the file for reading text in the named encoding. Malformed input is replaced by U+FFFD if
        /// fallback is true, and raises an error when read otherwise.
        /// </summary>
        /// <exception cref="UnsupportedEncodingException">if the encoding is not known</exception>
        public TextReader getInputStreamReader(string encoding, bool fallback)
        {
            Encoding enc;
            try {
                // Unlike .NET, "UTF-16" without a byte order mark is big-endian.
                enc = Encoding.GetEncoding(encoding.Equals("utf-16", StringComparison.OrdinalIgnoreCase) ? "utf-16BE" : encoding,
                    EncoderFallback.ExceptionFallback,
                    fallback ? new DecoderReplacementFallback("\uFFFD") : DecoderFallback.ExceptionFallback);
            } catch (ArgumentException) {
                throw new UnsupportedEncodingException(encoding);
            }
            return new StreamReader(IOFile.OpenRead(path), enc, false);
        }

        /// <summary>Opens the file for writing at its end, creating it if needed.</summary>
        /// <exception cref="FileNotFoundException">if the file cannot be opened for writing</exception>
        public FileStream makeAppendOutputStream()
        {
            try {
                return new FileStream(path, FileMode.Append, FileAccess.Write);
            } catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) {
                throw new FileNotFoundException(path + " (" + e.Message + ")");
            }
        }
    }
}
