/*
 * Implements the EXPath file module's functions as extension functions. The file-module namespace
 * holds both the functions and their error codes, and a single shared instance holds the registry.
 * The registry maps each function name and arity to a SystemFunction subclass whose call method
 * reads its arguments by position. Most calls first run the allowed-protocols check. They then
 * turn the path string into a File through toFile and its checking helpers, and do the file-system
 * work. Failures are raised as XPathExceptions whose codes are built by error(). Serialization,
 * copying, deletion and temp-file cleanup are shared static helpers on the outer class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Saxon.Ejava.io;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Impl.Helpers;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Hej.z;
using File = Saxon.Ejava.io.File;
using FileNotFoundException = Saxon.Ejava.io.FileNotFoundException;
using IOException = System.IO.IOException;


namespace Saxon.Eej.functions.extfn
{
    /**
     * This class defines the calls provided in EXPath File Module;
     * see http://www.expath.org/spec/file
     */
    
    public class EXPathFileFunctionSet : BuiltInFunctionSet
    {

        private static readonly EXPathFileFunctionSet THE_INSTANCE = new EXPathFileFunctionSet();

        /// <summary>
        /// Returns the one shared function set, so every lookup sees the same registrations made by
        /// init in the private constructor.
        /// </summary>
        public static EXPathFileFunctionSet getInstance()
        {
            return THE_INSTANCE;
        }

        /// <summary>
        /// Version of the module, parsed with the invariant culture so that "1.0" reads the same
        /// whatever the process locale's decimal separator is.
        /// </summary>
        public static readonly BigDecimalValue VERSION = new BigDecimalValue(Singulink.Numerics.BigDecimal.Parse("1.0", NumberStyles.Number, CultureInfo.InvariantCulture));


        /// <summary>
        /// Function names are registered in this namespace, and getNamespace returns the same URI,
        /// so the two stay in step.
        /// </summary>
        public static readonly NamespaceUri NAMESPACE = NamespaceUri.EXPATH_FILE;
        public const string PREFIX = "file";

        /// <summary>
        /// Error codes share the function namespace and the "file" prefix, so error(msg,
        /// "not-found") yields the code file:not-found.
        /// </summary>
        public static readonly NamespaceUri ERROR_NAMESPACE = NAMESPACE;
        public const string ERROR_PREFIX = "file";

        /// <summary>
        /// Private so that THE_INSTANCE is the only instance; the constructor fills the registry at
        /// once. Static field initializers run in textual order, so this runs before
        /// READ_TEXT_OPTION_DETAILS and NEWLINE exist. That is harmless because init only stores
        /// factory lambdas and never reads those fields.
        /// </summary>
        private EXPathFileFunctionSet()
        {
            init();
        }

        /// <summary>
        /// Option table shared by read-text and read-text-lines when their second argument is a
        /// map; it is filled by the static constructor before any call can reach
        /// processSuppliedOptions.
        /// </summary>
        private static readonly OptionsParameter READ_TEXT_OPTION_DETAILS =
            new OptionsParameter(40);
        /// <summary>
        /// Declares the two keys a read-text options map may hold: an optional encoding string and
        /// a single boolean fallback flag. processSuppliedOptions checks supplied maps against this
        /// table.
        /// </summary>
        static EXPathFileFunctionSet()
        {
            READ_TEXT_OPTION_DETAILS.addAllowedOption("encoding", SequenceType.OPTIONAL_STRING);
            READ_TEXT_OPTION_DETAILS.addAllowedOption("fallback", SequenceType.SINGLE_BOOLEAN, null);
        }

            
        /// <summary>
        /// Each register call binds a name and arity to a factory lambda plus result and argument
        /// types. Several arities of one name share one implementation class, and that class tells
        /// the overloads apart at run time by arguments.Length or getArity.
        /// </summary>
        private void init()
        {
            // append/2 and append/3 both create FileAppend; the three-argument form adds an
            // element holding serialization parameters, which FileAppend detects through
            // arguments.Length > 2.
            register("append", 2, (e) => e.populate(() => new FileAppend(),
                                                    AnyItemType.getInstance(), STAR, 8704)
                                          .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                          .arg(1, AnyItemType.getInstance(), STAR, null));

            register("append", 3, (e) => e.populate(() => new FileAppend(),
                                                    AnyItemType.getInstance(), STAR, 8704)
                                          .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                          .arg(1, AnyItemType.getInstance(), STAR, null)
                                          .arg(2, NodeKindType.ELEMENT, ONE, null));

            // Binary content arrives as a single xs:base64Binary, and FileAppendBinary casts
            // arguments[1].head() to Base64BinaryValue on that basis.
            register("append-binary", 2, (e) => e.populate(() => new FileAppendBinary(),
                                                           AnyItemType.getInstance(), STAR, 8704)
                                                 .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                 .arg(1, BuiltInAtomicType.BASE64_BINARY, ONE, null));

            register("append-text", 2, (e) => e.populate(() => new FileAppendText(),
                                                         AnyItemType.getInstance(), STAR, 8704)
                                               .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                               .arg(1, BuiltInAtomicType.STRING, ONE, null));

            // The encoding argument is OPT, so an empty sequence is accepted here and the
            // implementation then falls back to UTF-8.
            register("append-text", 3, (e) => e.populate(() => new FileAppendText(),
                                                         AnyItemType.getInstance(), STAR, 8704)
                                               .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                               .arg(1, BuiltInAtomicType.STRING, ONE, null)
                                               .arg(2, BuiltInAtomicType.STRING, OPT, null));

            // The lines argument is STAR: zero or more strings, each written with a trailing line
            // separator by FileAppendTextLines.
            register("append-text-lines", 2, (e) => e.populate(() => new FileAppendTextLines(),
                                                               AnyItemType.getInstance(), STAR, 8704)
                                                     .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                     .arg(1, BuiltInAtomicType.STRING, STAR, null));

            register("append-text-lines", 3, (e) => e.populate(() => new FileAppendTextLines(),
                                                               AnyItemType.getInstance(), STAR, 8704)
                                                     .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                     .arg(1, BuiltInAtomicType.STRING, STAR, null)
                                                     .arg(2, BuiltInAtomicType.STRING, OPT, null));

            // base-dir takes no arguments and yields an optional result, because FileBaseDir
            // returns the empty sequence when no static base URI or parent is available.
            register("base-dir", 0, (e) => e.populate(() => new FileBaseDir(),
                                                      AnyItemType.getInstance(), OPT, 0));

            register("children", 1, (e) => e.populate(() => new FileChildren(),
                                                      BuiltInAtomicType.STRING, STAR, LATE)
                                            .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("copy", 2, (e) => e.populate(() => new FileCopy(),
                                                  AnyItemType.getInstance(), STAR, 8704)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                        .arg(1, BuiltInAtomicType.STRING, ONE, null));

            register("create-dir", 1, (e) => e.populate(() => new FileCreateDir(),
                                                        AnyItemType.getInstance(), STAR, 8704)
                                              .arg(0, BuiltInAtomicType.STRING, ONE, null));

            // create-temp-dir/2 and /3 differ only by a directory argument; FileCreateTempDir
            // chooses the createTempFile overload from arguments.Length == 2.
            register("create-temp-dir", 2, (e) => e.populate(() => new FileCreateTempDir(),
                                                            AnyItemType.getInstance(), STAR, 8704)
                                                  .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                  .arg(1, BuiltInAtomicType.STRING, ONE, null));

            register("create-temp-dir", 3, (e) => e.populate(() => new FileCreateTempDir(),
                                                            AnyItemType.INSTANCE, STAR, 8704)
                                                  .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                  .arg(1, BuiltInAtomicType.STRING, ONE, null)
                                                  .arg(2, BuiltInAtomicType.STRING, ONE, null));

            register("create-temp-file", 2, (e) => e.populate(() => new FileCreateTempFile(),
                                                             AnyItemType.INSTANCE, STAR, 8704)
                                                   .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                   .arg(1, BuiltInAtomicType.STRING, ONE, null));

            register("create-temp-file", 3, (e) => e.populate(() => new FileCreateTempFile(),
                                                             AnyItemType.INSTANCE, STAR, 8704)
                                                   .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                   .arg(1, BuiltInAtomicType.STRING, ONE, null)
                                                   .arg(2, BuiltInAtomicType.STRING, ONE, null));

            register("current-dir", 0, (e) => e.populate(() => new FileCurrentDir(),
                                                         BuiltInAtomicType.STRING, ONE, 0));

            // delete/1 and delete/2 share FileDelete, which reads the recursive flag only when
            // arguments.Length == 2.
            register("delete", 1, (e) => e.populate(() => new FileDelete(),
                                                    AnyItemType.INSTANCE, STAR, 8704)
                                          .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("delete", 2, (e) => e.populate(() => new FileDelete(),
                                                    AnyItemType.INSTANCE, STAR, 8704)
                                          .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                          .arg(1, BuiltInAtomicType.BOOLEAN, ONE, null));

            register("dir-separator", 0, (e) => e.populate(() => new FileDirSeparator(),
                                                           BuiltInAtomicType.STRING, ONE, 0));

            // ERROR_PATH_EXISTS holds the string "exists", so this registers the function named
            // exists; the next call registers is-dir in the same way through
            // ERROR_PATH_IS_DIRECTORY.
            register(ERROR_PATH_EXISTS, 1, (e) => e.populate(() => new FileExists(),
                                                            BuiltInAtomicType.BOOLEAN, ONE, LATE)
                                                  .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register(ERROR_PATH_IS_DIRECTORY, 1, (e) => e.populate(() => new FileIsDir(),
                                                                   BuiltInAtomicType.BOOLEAN, ONE, LATE)
                                                         .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("is-file", 1, (e) => e.populate(() => new FileIsFile(),
                                                     BuiltInAtomicType.BOOLEAN, ONE, LATE)
                                           .arg(0, BuiltInAtomicType.STRING, ONE, null));

            // The result is typed xs:dateTimeStamp, and FileLastModified builds it by adding a
            // millisecond duration to the epoch value.
            register("last-modified", 1, (e) =>e.populate(() => new FileLastModified(),
                                                          BuiltInAtomicType.DATE_TIME_STAMP, ONE, LATE)
                                                .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("line-separator", 0, (e) => e.populate(() => new FileLineSeparator(),
                                                            BuiltInAtomicType.STRING, ONE, 0));

            // Three arities of list share FileList: the path alone, then a recursive flag, then a
            // glob pattern, read by arguments.Length > 1 and > 2.
            register("list", 1, (e) => e.populate(() => new FileList(),
                                                  BuiltInAtomicType.STRING, STAR, LATE)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("list", 2, (e) => e.populate(() => new FileList(),
                                                  BuiltInAtomicType.STRING, STAR, LATE)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                        .arg(1, BuiltInAtomicType.BOOLEAN, ONE, null));

            register("list", 3, (e) => e.populate(() => new FileList(),
                                                  BuiltInAtomicType.STRING, STAR, LATE)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                        .arg(1, BuiltInAtomicType.BOOLEAN, ONE, null)
                                        .arg(2, BuiltInAtomicType.STRING, ONE, null));

            register("move", 2, (e) => e.populate(() => new FileMove(),
                                                  AnyItemType.INSTANCE, STAR, 8704)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                        .arg(1, BuiltInAtomicType.STRING, ONE, null));

            register("name", 1, (e) => e.populate(() => new FileName(),
                                                  BuiltInAtomicType.STRING, ONE, LATE)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("parent", 1, (e) => e.populate(() => new FileParent(),
                                                    BuiltInAtomicType.STRING, OPT, LATE)
                                          .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("path-separator", 0, (e) => e.populate(() => new FilePathSeparator(),
                                                            BuiltInAtomicType.STRING, ONE, 0));

            register("path-to-native", 1, (e) => e.populate(() => new FilePathToNative(),
                                                            BuiltInAtomicType.STRING, ONE, LATE)
                                                  .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("path-to-uri", 1, (e) => e.populate(() => new FilePathToUri(),
                                                         BuiltInAtomicType.ANY_URI, ONE, LATE)
                                               .arg(0, BuiltInAtomicType.STRING, ONE, null));

            // read-binary takes an optional offset and length; FileReadBinary defaults the length
            // to the rest of the file after the offset.
            register("read-binary", 1, (e) => e.populate(() => new FileReadBinary(),
                                                        BuiltInAtomicType.BASE64_BINARY, ONE, LATE)
                                              .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("read-binary", 2, (e) => e.populate(() => new FileReadBinary(),
                                                        BuiltInAtomicType.BASE64_BINARY, ONE, LATE)
                                              .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                              .arg(1, BuiltInAtomicType.INTEGER, ONE, null));

            register("read-binary", 3, (e) => e.populate(() => new FileReadBinary(),
                                                        BuiltInAtomicType.BASE64_BINARY, ONE, LATE)
                                              .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                              .arg(1, BuiltInAtomicType.INTEGER, ONE, null)
                                              .arg(2, BuiltInAtomicType.INTEGER, ONE, null));

            register("read-text", 1, (e) => e.populate(() => new FileReadText(),
                                                      BuiltInAtomicType.STRING, ONE, LATE)
                                            .arg(0, BuiltInAtomicType.STRING, ONE, null));

            // The second argument of read-text and read-text-lines may be an encoding string or an
            // options map; FileReadText tells them apart with is StringValue and is MapItem.
            ItemType mapOrString = ChoiceItemType.of(BuiltInAtomicType.STRING, MapType.ANY_MAP_TYPE);
            register("read-text", 2, (e) => e.populate(() => new FileReadText(),
                                                      BuiltInAtomicType.STRING, ONE, LATE)
                                            .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                            .arg(1, mapOrString, OPT, null));

            register("read-text-lines", 1, (e) => e.populate(() => new FileReadTextLines(),
                                                            BuiltInAtomicType.STRING, STAR, LATE)
                                                  .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("read-text-lines", 2, (e) => e.populate(() => new FileReadTextLines(),
                                                            BuiltInAtomicType.STRING, STAR, LATE)
                                                  .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                  .arg(1, mapOrString, OPT, null));

            register("resolve-path", 1, (e) => e.populate(() => new FileResolvePath(),
                                                          BuiltInAtomicType.STRING, ONE, LATE)
                                                .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("size", 1, (e) => e.populate(() => new FileSize(),
                                                  BuiltInAtomicType.INTEGER, ONE, LATE)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("temp-dir", 0, (e) => e.populate(() => new FileTempDir(),
                                                      BuiltInAtomicType.STRING, ONE, LATE));

            // write/2 and write/3 both serialize through FileWrite; only the three-argument form
            // supplies explicit serialization parameters.
            register("write", 2, (e) => e.populate(() => new FileWrite(),
                                                  AnyItemType.INSTANCE, STAR, LATE)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                        .arg(1, AnyItemType.getInstance(), STAR, null));

            register("write", 3, (e) => e.populate(() => new FileWrite(),
                                                  AnyItemType.INSTANCE, STAR, LATE)
                                        .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                        .arg(1, AnyItemType.getInstance(), STAR, null)
                                        .arg(2, NodeKindType.ELEMENT, ONE, null));

            register("write-binary", 2, (e) => e.populate(() => new FileWriteBinary(),
                                                          AnyItemType.getInstance(), STAR, 8704)
                                                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                .arg(1, BuiltInAtomicType.BASE64_BINARY, ONE, null));

            // write-binary/3 adds an integer offset, which makes FileWriteBinary rewrite the file
            // in place rather than replace it.
            register("write-binary", 3, (e) => e.populate(() => new FileWriteBinary(),
                                                          AnyItemType.getInstance(), STAR, 8704)
                                                .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                .arg(1, BuiltInAtomicType.BASE64_BINARY, ONE, null)
                                                .arg(2, BuiltInAtomicType.INTEGER, ONE, null));

            register("write-text", 2, (e) => e.populate(() => new FileWriteText(),
                                                       AnyItemType.INSTANCE, STAR, 8704)
                                             .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                             .arg(1, BuiltInAtomicType.STRING, ONE, null));

            register("write-text", 3, (e) => e.populate(() => new FileWriteText(),
                                                       AnyItemType.INSTANCE, STAR, 8704)
                                             .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                             .arg(1, BuiltInAtomicType.STRING, ONE, null)
                                             .arg(2, BuiltInAtomicType.STRING, OPT, null));

            register("write-text-lines", 2, (e) => e.populate(() => new FileWriteTextLines(),
                                                             AnyItemType.INSTANCE, STAR, 8704)
                                                   .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                   .arg(1, BuiltInAtomicType.STRING, STAR, null));

            register("write-text-lines", 3, (e) => e.populate(() => new FileWriteTextLines(),
                                                             AnyItemType.INSTANCE, STAR, 8704)
                                                   .arg(0, BuiltInAtomicType.STRING, ONE, null)
                                                   .arg(1, BuiltInAtomicType.STRING, STAR, null)
                                                   .arg(2, BuiltInAtomicType.STRING, OPT, null));

        }


        /// <summary>
        /// Hard-wired to the EXPath file namespace, the same URI as NAMESPACE.
        /// </summary>
        public override NamespaceUri getNamespace()
        {
            return NamespaceUri.EXPATH_FILE;
        }

        /// <summary>
        /// Prefix used when the set is presented to users; the same "file" string prefixes error
        /// codes through ERROR_PREFIX.
        /// </summary>
        public override string getConventionalPrefix()
        {
            return PREFIX;
        }

        /// <summary>
        /// Opens the file for appending; used by append, append-binary, append-text and
        /// append-text-lines, and by serialize when append is true.
        /// </summary>
        private static FileStream makeFileAppendOutputStream(File file)
        {
            return file.makeAppendOutputStream();
        }

        /// <summary>
        /// Wraps the stream in a writer for the named encoding; the append-text and write-text
        /// callers map an UnsupportedEncodingException from it to unknown-encoding.
        /// </summary>
        private static TextWriter newOutputStreamWriter(Stream stream, string encoding)
        {
            return IOUtils.newOutputStreamWriter(stream, encoding);
        }

        /// <summary>
        /// Turns a user path into a File in one of three ways. An absolute path is returned
        /// unchanged. A path that starts with "file:" is read as a URI and converted to its local
        /// path. Anything else is resolved against currentWorkingDirectory and canonicalized, so
        /// "sub/../a.txt" with working directory /work becomes /work/a.txt.
        /// </summary>
        private static Saxon.Ejava.io.File toFile(string path)
        {
            File file;
            try {
                file = new File(path);
                // Absolute paths skip canonicalization, so ".." segments in them remain in the
                // returned File.
                if (file.isAbsolute()) {
                    return file;
                }
                // Only reached for non-absolute paths that start with "file:". Backslashes are
                // turned into forward slashes first, so a URI written with Windows separators
                // still parses.
                if (path.StartsWith("file:")) {
                    // new-style file URI
                    Uri u = new Uri(path.Replace('\\', '/'), UriKind.RelativeOrAbsolute);
                    // Uri.LocalPath gives the unescaped file-system path, so %20 in the URI
                    // becomes a space in the file name.
                    return new File(u.LocalPath);
                }
                // Relative paths are resolved against the expath.base.directory environment
                // variable when it is set, not only against the process directory.
                string wd = currentWorkingDirectory();
                if (wd != null) {
                    return new File(wd, path).getCanonicalFile();
                }
                // Fallback used only when no working directory string is available; it
                // canonicalizes the path as given.
                return file.getCanonicalFile();
            } catch (UriFormatException e) {
                // Both failure kinds become XPathExceptions without an error code, unlike the
                // helpers below that go through error().
                throw new XPathException("URISyntax error in file path:" + path);
            } catch (IOException e) {
                throw new XPathException("IO error in file path:" + path);
            }
        }

        /**
    	 * Get the current working directory. This is taken from the environment variable
    	 * expath.base.directory if it is set, and otherwise from the current directory of the process.
    	 *
    	 * @return the current working directory as a filepath
    	 */

	    private static string currentWorkingDirectory() {
		    // The null-coalescing operator means an unset variable falls back to the process's
		    // current directory.
		    return Environment.GetEnvironmentVariable("expath.base.directory") ?? Environment.CurrentDirectory;
	    }

	    /**
	     * Ensure that a file exists for a given filepath; any failure gets turned into
	     * an exception
	     *
	     * @param path the filepath in URI format
	     * @return the File
	     * @throws XPathException in the event of an error; in particular, if the file does not exist
	     */

	    private static File toExistingFile(string path) {
		    // Resolves through toFile first, so a relative path is tested for existence after it
		    // has been resolved against the working directory.
		    File f = EXPathFileFunctionSet.toFile(path);
		    if (!f.exists()) {
			    throw error("No file exists at " + path, ERROR_PATH_NOT_EXIST);
		    }
		    return f;
	    }

        /**
    	 * Ensure that the path supplied points to an existing readable file; it is an error
    	 * for the path to point to a directory.
    	 *
    	 * @param path the filepath in URI format
    	 * @return the File in the event of success
    	 * @throws XPathException if the file does not exist or is a directory
    	 */

	    private static File checkReadSource(string path) {
		    // toExistingFile has already raised not-found for a missing path, so a directory is
		    // the case rejected here, with code is-dir.
		    File f = EXPathFileFunctionSet.toExistingFile(path);
		    if (f.isDirectory()) {
			    throw error("Path " + path + " is a directory",
					    ERROR_PATH_IS_DIRECTORY);
		    }
		    if (!f.exists()) {
			    throw error("File not found: " + path,  ERROR_PATH_NOT_EXIST);
		    }
		    return f;
	    }

        /**
    	 * Ensure that the path supplied points to an existing writeable location, and return a File if so.
    	 *
    	 * @param path the filepath in URI format
    	 * @return the File in the event of success
    	 * @throws XPathException if the file specified is a directory, or if its parent does not exist
    	 */
	    private static File checkWriteDestination(string path) {
		    // Only the target and its parent are checked; the target itself need not exist, since
		    // write functions create it.
		    File f = EXPathFileFunctionSet.toFile(path);
		    if (f.isDirectory()) {
                throw error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
            }
            // A missing parent is reported as no-dir, so writing to /nonexistent/dir/a.txt fails
            // before any stream is opened.
            if (!f.getParentFile().exists()) {
                throw error("Parent directory does not exist: " + path, ERROR_PATH_NOT_DIRECTORY);
            }
            return f;
        }

        /// <summary>
        /// Raises no-dir when nothing exists at the path. A path that exists but is a file passes,
        /// so FileChildren and FileList check isDirectory themselves.
        /// </summary>
        private static File toExistingDirectory(string path) {
            File f = EXPathFileFunctionSet.toFile(path);
            if (!f.exists()) {
                throw error("No directory exists at " + path, ERROR_PATH_NOT_DIRECTORY);
            }
            return f;
        }

        /// <summary>
        /// Code for an offset or length outside the file; readBinary and FileWriteBinary raise it
        /// for negative values and for ranges past the end.
        /// </summary>
        public const string ERROR_INDEX_OUT_OF_BOUNDS = "out-of-range";

	    /// <summary>
	    /// Local names of the error codes; error() qualifies each one with ERROR_PREFIX and
	    /// ERROR_NAMESPACE when building the exception.
	    /// </summary>
	    private const string ERROR_PATH_NOT_EXIST = "not-found";
	    /** The path already exists, so a create operation is not possible. */
	    private const string ERROR_PATH_EXISTS = "exists";
	    /** A directory was expected, but the path points to a location which is not a directory. */
	    private const string ERROR_PATH_NOT_DIRECTORY = "no-dir";
	    /** A directory was not expected, but the path points to a location which is a directory. */
	    private const string ERROR_PATH_IS_DIRECTORY = "is-dir";
	    /// <summary>
	    /// Raised by the append-text, write-text and read helpers when the requested character
	    /// encoding cannot be used.
	    /// </summary>
	    private const string ERROR_UNKNOWN_ENCODING = "unknown-encoding";
	    /** Either a read or a write operation failed (on interaction with the OS). */
	    public const string ERROR_IO = "io-error";

        /// <summary>
        /// Builds the exception and returns it without throwing, so callers write "throw
        /// error(...)". The code is a QName in the file namespace, for example file:io-error.
        /// </summary>
        public static XPathException error(string message, string code) {
            XPathException err = new XPathException(message);
            err.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE, code));
            return err;
        }

        /// <summary>
        /// Same as the two-argument overload, but keeps the underlying exception as the cause so
        /// the OS-level detail is not lost.
        /// </summary>
        public static XPathException error(string message, System.Exception cause, string code) {
            XPathException err = new XPathException(message, cause);
            err.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE, code));
            return err;
        }

        /// <summary>
        /// Writes a sequence of items to a file through the configured serializer. Append mode
        /// opens the file for appending; otherwise FileMode.Create truncates an existing file or
        /// creates a new one. A directory at the path is rejected with is-dir before any stream is
        /// opened.
        /// </summary>
        private static void serialize(XPathContext context, string path, bool append, Sequence contents, SerializationProperties properties) {

		    // The serializer factory comes from the configuration, and the pipeline is taken from
		    // the controller, so serialization runs with this query's XPath context.
		    SerializerFactory sf = context.getConfiguration().getSerializerFactory();
		    PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
		    pipe.setXPathContext(context);
		    File f = EXPathFileFunctionSet.toFile(path);
		    if (f.isDirectory()) {
			    throw error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
		    }

		    FileStream stream;
		    try {
			    if (append) {
				    stream = makeFileAppendOutputStream(f);
			    } else {
				    // FileMode.Create replaces any existing content, which gives write its
				    // overwrite behaviour as opposed to append.
				    stream = new FileStream(f.getPath(), FileMode.Create);
			    }
		    } catch (FileNotFoundException e) {
                throw error("Failed to write to file " + path, e, ERROR_UNKNOWN_ENCODING);
            }

            // The file stream is wrapped as a StreamResult so the serializer writes straight into
            // the opened file.
            Result result = new StreamResult(stream);
		    Receiver receiver = sf.getReceiver(result, properties, pipe);
		    // The receiver must be opened and a document started before items are appended;
		    // endDocument and close must follow, in that order, to flush the serialized output.
		    receiver.open();
		    receiver.startDocument(0);
		    // Every item is passed to the receiver in sequence order, so atomic values and nodes
		    // are serialized together in one document event stream.
		    SequenceIterator iter = contents.iterate();
		    Item it;
		    while ((it = iter.next()) != null) {
			    receiver.append(it);
		    }
		    receiver.endDocument();
		    receiver.close();
		    // The stream is closed after the receiver, and a failure to close is ignored, so an
		    // IOException at this point does not reach the caller.
		    try {
			    stream.Close();
		    } catch (IOException e) {
                // no action
            }
	    }

	    /// <summary>
	    /// Copies the contents of one directory into an existing target directory, recursing into
	    /// subdirectories. Where a directory needs to be copied but a plain file stands at the
	    /// target name, that file is deleted and replaced with an empty directory before recursion.
	    /// </summary>
	    private static void copyDirectory(File from, File to) {
		    // listFiles is wrapped in requireNonNull, so a null listing surfaces as an exception
		    // rather than an empty loop.
		    File[] files = Objects.requireNonNull(from.listFiles());
		    foreach (File contentToBeCopied in files) {
			    File target = new File(to, contentToBeCopied.getName());
			    if (contentToBeCopied.isDirectory()) {
                    // An existing directory at the target is reused and merged into; only a
                    // non-directory in the way is removed.
                    if (target.exists()) {
                        if (!target.isDirectory()) {
                            // delete and create new empty folder
                            if (!target.delete()) {
                                // The file blocking the new directory could not be removed, so the
                                // copy stops with io-error.
                                throw error("Failed to delete existing file " + target, ERROR_IO);
                            }
                            if (!target.mkdir()) {
                                throw error("Failed to create new directory " + target, ERROR_IO);
                            }
                        }
                    } else if (!target.mkdir()) {
                        // The target directory did not exist and mkdir failed, so the copy stops
                        // with io-error rather than recursing into a missing directory.
                        throw error("Failed to create new directory "  + target, ERROR_IO);
                    }
                    // Recursion happens after the target directory is certain to exist, so each
                    // level's copyFile calls have somewhere to write.
                    copyDirectory(contentToBeCopied, target);
			    } else {
				    // A file cannot replace a directory of the same name, so that case fails with
				    // is-dir instead of being overwritten.
				    if (target.exists() && target.isDirectory()) {
                        throw error("Cannot copy " + contentToBeCopied.getAbsolutePath() +
                                " because directory " + target.getAbsolutePath() + " is in the way",
                                ERROR_PATH_IS_DIRECTORY);
				    }
				    // Plain files go through copyFile, which maps a missing directory to no-dir
				    // and other I/O failures to io-error.
				    copyFile(contentToBeCopied, target);
			    }
		    }
	    }

	    private static void copyFile(File sourceFile, File destFile) {
            try {
                // DirectoryNotFoundException derives from IOException, so it must be caught first
                // for the more specific no-dir code to be reported.
                File.copyFile(sourceFile, destFile);
            } catch (DirectoryNotFoundException e) {
                throw error("No directory exists for " + destFile.getPath(), e, ERROR_PATH_NOT_DIRECTORY);
            } catch (IOException e) {
                throw error("Cannot copy to " + destFile.getPath(), e, ERROR_IO);
            }
	    }

	    private static void deleteTempFile(XPathContext context, File temp) {
            // The temporary path is marked for deletion at exit only when the configuration's
            // delete-temporary-files feature is on; otherwise it remains after the process ends.
            if (context.getConfiguration().getConfigurationProperty(Feature<bool>.EXPATH_FILE_DELETE_TEMPORARY_FILES)) {
                temp.deleteOnExit();
            }
	    }

	    /// <summary>
	    /// Deletes depth-first: every child of a directory is deleted before the directory itself,
	    /// because a directory must be empty to be removed.
	    /// </summary>
	    private static void deleteRecursive(File file) {
            if (file.isDirectory()) {
                File[] files = Objects.requireNonNull(file.listFiles());
                foreach (File f in files) {
                    deleteRecursive(f);
                }
            }
            // The boolean result of delete is not checked here, so FileDelete's recursive branch
            // reports errors only through exceptions.
            file.delete();
	    }

        /// <summary>
        /// Wraps an IOException as io-error and throws it from inside this method. Callers write
        /// "throw handleIOError(e)" only so that the compiler accepts the branch.
        /// </summary>
        private static XPathException handleIOError(IOException err) {
		    XPathException exp = new XPathException(err);
		    string code = ERROR_IO;
		    exp.setErrorCodeQName(new StructuredQName(ERROR_PREFIX, ERROR_NAMESPACE, code));
		    throw exp;
	    }

        /*  
        * Get a reader for the content of a file.
        *
        * @param file the file to read
        * @param encoding the character encoding of the file
        * @param fallback true if invalid characters are to be replaced rather than rejected
        * @return a reader for the file
        * @throws Saxon.Hej.trans.XPathException if the encoding is not supported
        */

        private static TextReader getInputStreamReader(File file, string encoding,
                                                       bool fallback) {
            // Encoding and fallback are passed straight to the File helper, and an I/O exception
            // from it is reported as unknown-encoding, naming the encoding that was asked for.
            try {
                return file.getInputStreamReader(encoding, fallback);
            } catch (Saxon.Ejava.io.IOException ex) {
                throw error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
            }
        }

        /// <summary>
        /// Returns the canonical parent directory of a path with a trailing separator, or null for
        /// "/" or when canonicalization fails. For example, /a/b/c.xml gives /a/b/ on a system
        /// whose separator is "/".
        /// </summary>
        public static string _parent(string path) {
            // The literal root "/" is treated as having no parent, so the caller can map it to the
            // empty sequence.
            if (path.Equals("/")) {
                return null;
            }
            File f = toFile(path);
            try {
                // Builds a new File from the parent path string and canonicalizes that, so
                // symbolic links and ".." in the parent are resolved.
                File g = new File(f.getParent());
                return g.getCanonicalPath() + File.separator;
            }
            catch (IOException _) {
            }
            return null;
        }

        /// <summary>
        /// base-dir: gives the directory that holds the static base URI, as a string ending with a
        /// separator, or the empty sequence.
        /// </summary>
        public class FileBaseDir : SystemFunction
        {
            

            /// <summary>
            /// For a relocatable package the call is left for run time, since the base URI may
            /// differ where the package is later loaded. Otherwise the result is computed now and
            /// embedded as a literal.
            /// </summary>
            public override Expression makeFunctionCall(params Expression[] arguments)
            {
                if (getRetainedStaticContext().getPackageData().isRelocatable())
                {
                    return base.makeFunctionCall(arguments);
                }
                else
                {
                    // An error while computing the literal becomes an ErrorExpression, so the
                    // failure is raised only if the expression is actually evaluated.
                    try
                    {
                        // we've got an absolute static URI available, we can use it to compute the base directory.
                        // This will break if serialized and deserialized on a different computer!
                        return Literal.makeLiteral(makeResult(getStaticBaseUriString()));
                    }
                    catch (XPathException ex)
                    {
                        return new ErrorExpression(new XmlProcessingException(ex));
                    }
                }
            }

            /// <summary>
            /// Dynamic path, used when makeFunctionCall kept a normal call: it computes the same
            /// value from the static base URI at run time.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] args)
            {
                return makeResult(getStaticBaseUriString());
            }

            /// <summary>
            /// Maps both a null base URI and a null result from _parent to the empty sequence;
            /// otherwise it returns the parent path as a string.
            /// </summary>
            private static GroundedValue makeResult(string baseURI)
            {
                if (baseURI == null)
                {
                    return EmptySequence.INSTANCE;
                }
                else
                {
                    string parent = EXPathFileFunctionSet._parent(baseURI);
                    if (parent == null) {
                        return EmptySequence.INSTANCE;
                    } else {
                        return StringValue.makeStringValue(parent);
                    }
                }
            }
        }

            /**
            * Abstract class for EXPath File functions, providing common utility methods.
            */
        public abstract class EXPathFileFunction : SystemFunction {

            /// <summary>
            /// Every function in this set calls this first. A null setting or the value "all" lets
            /// everything through. Otherwise the comma-separated list must contain "file" exactly,
            /// or an IllegalArgumentException is thrown.
            /// </summary>
            protected internal void checkAllowedProtocols(XPathContext context) {
                // The allowed-protocols configuration property is read on each call, so a change
                // to the configuration takes effect on the next function call.
                string allowedProtocols = context.getConfiguration()
                                                              .getConfigurationProperty(Feature<string>.ALLOWED_PROTOCOLS);
                if (allowedProtocols != null && !"all".Equals(allowedProtocols)) {
                    // The separator is a comma plus optional whitespace, so "http, file" splits
                    // into "http" and "file" and is allowed, while "FILE" does not match because
                    // the comparison is case-sensitive.
                    string[] protocols = Regex.Split(allowedProtocols, ",\\s*");
                    foreach (string protocol in protocols) {
                        if ("file".Equals(protocol)) {
                            return;
                        }
                    }
                    // This is an IllegalArgumentException, not an XPathException with a file:
                    // code, so callers see a different kind of failure from the other errors here.
                    throw new IllegalArgumentException("file: protocol access denied");
                }
            }
        }

        /// <summary>
        /// append: serializes arguments[1] onto the end of the file named by arguments[0].
        /// </summary>
        public class FileAppend : EXPathFileFunction {

            public override Saxon.Hej.om.Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                SerializationProperties sparams;
                // With a third argument, the element's serialization parameters are converted into
                // properties; without one, the output method is forced to xml.
                if (arguments.Length > 2) {
                    SerializationParamsHandler sph = new SerializationParamsHandler();
                    sph.setSerializationParams((NodeInfo)arguments[2].head());
                    sparams = sph.getSerializationProperties();
                } else {
                    Properties props = new Properties();
                    props.setProperty("method", "xml");
                    sparams = new SerializationProperties(props);
                }
                // append is true, so existing content is kept and serialize opens the file in
                // append mode.
                EXPathFileFunctionSet.serialize(context, path, true, arguments[1], sparams);
                return EmptySequence.INSTANCE;
            }
        }

        /// <summary>
        /// append-binary: writes the decoded bytes of a base64Binary value onto the end of a file.
        /// </summary>
        public class FileAppendBinary : EXPathFileFunction {


            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                try {
                    File f = EXPathFileFunctionSet.toFile(path);
                    // A directory path is rejected up front; otherwise a missing file is created
                    // by the append stream and an existing one grows.
                    if (f.isDirectory()) {
                        throw EXPathFileFunctionSet.error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
                    }
                    // The stream is closed only on the success path; exceptions are mapped to
                    // no-dir for FileNotFoundException and to io-error for other IOExceptions.
                    FileStream stream = EXPathFileFunctionSet.makeFileAppendOutputStream(f);
                    Base64BinaryValue arg = (Base64BinaryValue)arguments[1].head();
                    stream.Write(arg.getBinaryValue());
                    stream.Close();
                } catch (FileNotFoundException e) {
                    throw EXPathFileFunctionSet.error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
                } catch (IOException e) {
                    throw EXPathFileFunctionSet.error("Failed to write to file " + path, e, ERROR_IO);
                }
                return EmptySequence.INSTANCE;
            }
        }

        /// <summary>
        /// append-text: appends one string to a file in the given encoding, UTF-8 by default.
        /// </summary>
        public class FileAppendText : EXPathFileFunction {

            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                string arg = arguments[1].head().getStringValue();
                string encoding = "UTF-8";
                // An empty third argument makes head() return null, so the UTF-8 default survives
                // append-text("f", "x", ()).
                if (arguments.Length > 2) {
                    Item enc = arguments[2].head();
                    if (enc != null) {
                        encoding = enc.getStringValue();
                    }
                }
                // f is declared outside the try block so the io-error message can report its
                // absolute path.
                File f = null;
                try {
                    f = EXPathFileFunctionSet.toFile(path);
                    if (f.isDirectory()) {
                        throw EXPathFileFunctionSet.error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
                    }
                    // The writer sits on an append stream, so the text is encoded and placed after
                    // any existing bytes; closing it flushes the encoded text to disk.
                    TextWriter w =
                            Objects.requireNonNull(EXPathFileFunctionSet
                                    .newOutputStreamWriter(
                                            EXPathFileFunctionSet.makeFileAppendOutputStream(
                                                    f),
                                            encoding));
                    w.Write(arg);
                    w.Close();
                } catch (UnsupportedEncodingException e) {
                    throw EXPathFileFunctionSet.error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
                } catch (FileNotFoundException e) {
                    throw EXPathFileFunctionSet.error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
                } catch (IOException e) {
                    throw EXPathFileFunctionSet.error("Failed to write to file " + f.getAbsolutePath(), e, ERROR_IO);
                }
                return EmptySequence.INSTANCE;
            }
        }

        /// <summary>
        /// append-text-lines: appends each string followed by the platform line separator.
        /// </summary>
        public class FileAppendTextLines : EXPathFileFunction {

            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                string encoding = "UTF-8";
                // An empty third argument is detected by comparing with the EmptySequence
                // singleton; in that case UTF-8 stays the encoding.
                if (arguments.Length > 2 && arguments[2] != EmptySequence.INSTANCE) {
                    encoding = arguments[2].head().getStringValue();
                }
                try {
                    File f = EXPathFileFunctionSet.toFile(path);
                    if (f.isDirectory()) {
                        throw EXPathFileFunctionSet.error("Path " + path + " is a directory", ERROR_PATH_IS_DIRECTORY);
                    }
                    TextWriter w =
                            EXPathFileFunctionSet.newOutputStreamWriter(
                                    EXPathFileFunctionSet.makeFileAppendOutputStream(
                                            f),
                                    encoding);
                    // Every string, including the last, is followed by NEWLINE, so appending
                    // ("a","b") on a system whose separator is "\n" adds "a\nb\n".
                    SequenceIterator iter = arguments[1].iterate();
                    Item it;
                    while ((it = iter.next()) != null) {
                        w.Write(it.getStringValue());
                        w.Write(NEWLINE);
                    }
                    w.Close();
                } catch (UnsupportedEncodingException e) {
                    throw EXPathFileFunctionSet.error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
                } catch (FileNotFoundException e) {
                    throw EXPathFileFunctionSet.error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
                } catch (IOException e) {
                    throw EXPathFileFunctionSet.error("Failed to write to file " + path, e, ERROR_IO);
                }
                return EmptySequence.INSTANCE;
            }
        }
            /**
            * Children function.
            */
        public class FileChildren : EXPathFileFunction {

            /// <summary>
            /// children: returns the absolute path of each entry in a directory, with a separator
            /// appended to subdirectories so they can be told apart from files.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                IList<StringValue> values = new List<StringValue>();
                string path = arguments[0].head().getStringValue();
                // toExistingDirectory only checks that the path exists, so the isDirectory test
                // below is what rejects a plain file, with no-dir.
                File source = EXPathFileFunctionSet.toExistingDirectory(path);
                if (!source.isDirectory()) {
                    throw EXPathFileFunctionSet.error("File " + path + " is not a directory", ERROR_PATH_NOT_DIRECTORY);
                }
                // The order of the results is the order listFiles returns; no sorting is applied.
                File[] files = Objects.requireNonNull(source.listFiles());
                foreach (File child in files) {
                    values.Add(new StringValue(
                            child.getAbsolutePath() + (child.isDirectory() ? File.separator : "")));
                }
                return SequenceExtent.makeSequenceExtent(values);
            }
        }

        /**
         * Copy a file or directory function.
         */
        public class FileCopy : EXPathFileFunction {

            /// <summary>
            /// copy: copies a file or a whole directory tree. If the source is a directory and the
            /// target an existing directory, the copy lands inside the target under the source's
            /// name. If the target does not exist, it becomes the copy itself.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                // The source must exist, so a missing source fails with not-found before anything
                // is created.
                File source = EXPathFileFunctionSet.toExistingFile(arguments[0].head().getStringValue());
                File target = EXPathFileFunctionSet.toFile(arguments[1].head().getStringValue());
                // source.exists() is already guaranteed by toExistingFile, so only isDirectory
                // chooses between the tree copy and the single-file copy.
                if (source.exists() && source.isDirectory()) {
                    if (target.exists()) {
                        if (target.isDirectory()) {
                            // For example, copying /a/src into the existing directory /b creates
                            // /b/src and fills it; the result of mkdir is not checked, and
                            // copyDirectory reuses the directory if it already exists.
                            target = new File(target, source.getName());
                            target.mkdir();
                            EXPathFileFunctionSet.copyDirectory(source, target);
                        } else {
                            throw EXPathFileFunctionSet.error("Source is a directory but target is a file", ERROR_PATH_EXISTS);
                        }
                    } else {
                        // A missing target becomes the new directory itself, so /a/src copied to
                        // /b/new puts the contents of src directly into /b/new.
                        target.mkdir();
                        EXPathFileFunctionSet.copyDirectory(source, target);
                    }
                } else {
                    // A file copied onto an existing directory keeps its own name inside it; any
                    // other target path is used as the new file name, and an existing file there
                    // is passed to copyFile to overwrite.
                    if (target.exists() && target.isDirectory()) {
                        target = new File(target, source.getName());
                    }
                    EXPathFileFunctionSet.copyFile(source, target);
                }

                return EmptySequence.INSTANCE;
            }
        }

        /**
         * Create a directory function.
         */
        public class FileCreateDir : EXPathFileFunction {

            /// <summary>
            /// create-dir: creates the directory and any missing ancestors. It succeeds silently
            /// when the directory already exists and fails with exists when a non-directory is in
            /// the way.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                File dir = EXPathFileFunctionSet.toFile(path);
                if (dir.exists()) {
                    if (!dir.isDirectory()) {
                        throw EXPathFileFunctionSet.error("Path " + path + " already exists and is not a directory", ERROR_PATH_EXISTS);
                    } // else it already exists, OK.
                } else {
                    // mkdirs creates intermediate directories too; it returning false is reported
                    // with the exists code.
                    if (!dir.mkdirs()) {
                        throw EXPathFileFunctionSet.error("Failed to create directory " + path, ERROR_PATH_EXISTS);
                    }
                }
                return EmptySequence.INSTANCE;
            }
        }

        /**
         * Create temporary directory function.
         */
        public class FileCreateTempDir : EXPathFileFunction {

            /// <summary>
            /// create-temp-dir: gets a unique name by creating a temporary file, deleting it, and
            /// creating a directory at the same path. The three-argument form places it under the
            /// given directory.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {

                checkAllowedProtocols(context);
                try {
                    string prefix = arguments[0].head().getStringValue();
                    string suffix = arguments[1].head().getStringValue();
                    File file;
                    // The two-argument form uses the default temporary location; the
                    // three-argument form resolves arguments[2] through toFile first.
                    if (arguments.Length == 2) {
                        file = Saxon.Ejava.io.File.createTempFile(prefix, suffix);
                    } else {
                        string path = arguments[2].head().getStringValue();
                        file = Saxon.Ejava.io.File.createTempFile(prefix, suffix,
                                EXPathFileFunctionSet.toFile(path));
                    }
                    // The canonical path is taken before the file is deleted, because it will be
                    // the directory's path.
                    string temp = file.getCanonicalPath();
                    // The placeholder file is removed so mkdirs can create a directory with the
                    // same unique name.
                    file.delete();
                    File dir = new File(temp);
                    dir.mkdirs();
                    // The directory, not the deleted placeholder, is registered for deletion at
                    // exit when that feature is configured.
                    EXPathFileFunctionSet.deleteTempFile(context, dir);
                    return new StringValue(dir.getCanonicalPath());
                } catch (IOException e) {
                    throw handleIOError(e);
                }
            }
        }

        /**
         * Create temporary file function.
         */
        public class FileCreateTempFile : EXPathFileFunction {

            /// <summary>
            /// create-temp-file: creates an empty temporary file, with an optional parent
            /// directory, and returns its canonical path.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                try {
                    string prefix = arguments[0].head().getStringValue();
                    string suffix = arguments[1].head().getStringValue();
                    File file;
                    if (arguments.Length == 2) {
                        file = Saxon.Ejava.io.File.createTempFile(prefix, suffix);
                    } else {
                        string path = arguments[2].head().getStringValue();
                        file = Saxon.Ejava.io.File.createTempFile(prefix, suffix,
                                EXPathFileFunctionSet.toFile(path));
                    }
                    // Registration for deletion happens before the path is returned, and only if
                    // the delete-temporary-files feature is on.
                    EXPathFileFunctionSet.deleteTempFile(context, file);
                    return new StringValue(file.getCanonicalPath());
                } catch (IOException e) {
                    throw handleIOError(e);
                }
            }
        }

        /**
         * Current directory function.
         */
        public class FileCurrentDir : EXPathFileFunction {

            /// <summary>
            /// current-dir: returns the working directory as resolved by toFile, so the
            /// expath.base.directory environment variable takes precedence over the process
            /// directory.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                // Resolving "." through toFile canonicalizes it to the working directory itself,
                // so the "." segment is dropped from the result.
                File f = EXPathFileFunctionSet.toFile(".");
                return new StringValue(f.getAbsolutePath() + (f.isDirectory() ? File.separator : ""));
            }
        }

        /**
         * Delete file or directory function.
         */

        public class FileDelete : EXPathFileFunction {

            /// <summary>
            /// delete: removes a file or directory. Without the recursive flag, a non-empty
            /// directory is refused with is-dir; with it, the whole tree is removed depth-first.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)	{
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                File f = EXPathFileFunctionSet.toExistingFile(path);
                bool recursive = false;
                // The flag exists only in the two-argument form; delete/1 is always non-recursive.
                if (arguments.Length == 2) {
                    recursive = ((BooleanValue)arguments[1].head()).getBooleanValue();
                }
                if (!recursive) {
                    // list() counts all entries, so a directory holding only hidden files still
                    // counts as non-empty and is refused.
                    if (f.isDirectory() && f.list().Length != 0) {
                        throw EXPathFileFunctionSet.error("Cannot delete non-empty directory " + f.getAbsolutePath(), ERROR_PATH_IS_DIRECTORY);
                    }
                    // Covers both files and empty directories; a false result from delete becomes
                    // io-error.
                    if (!f.delete()) {
                        throw EXPathFileFunctionSet.error("Failed to delete file " + f.getAbsolutePath(), ERROR_IO);
                    }
                }
                else {
                    try {
                        // deleteRecursive works on plain files as well as directories, so
                        // delete(path, true()) on a single file simply deletes it.
                        EXPathFileFunctionSet.deleteRecursive(f);
                    } catch (IOException e) {
                        throw EXPathFileFunctionSet.error("Failed to delete " + path, e, ERROR_IO);
                    }
                }
                return EmptySequence.INSTANCE;
            }
        }


        /**
         * Directory Separator function.
         */
        public class FileDirSeparator : EXPathFileFunction {

            /// <summary>
            /// dir-separator: the platform's file-name separator as the File helper reports it, for
            /// example "/" or "\".
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                return new StringValue(File.separator);
            }
        }

        public class FileExists : EXPathFileFunction {


            /// <summary>
            /// exists: true when anything exists at the resolved path, whether file or directory; a
            /// missing path gives false rather than an error.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)  {
                checkAllowedProtocols(context);
                 File f = toFile(arguments[0].head().getStringValue());
                return BooleanValue.get(f.exists());
            }
        }

        public class FileIsDir : EXPathFileFunction {


            /// <summary>
            /// is-dir: false both for a missing path and for a path that holds a plain file.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                File f = EXPathFileFunctionSet.toFile(arguments[0].head().getStringValue());
                return f.exists() && f.isDirectory() ? BooleanValue.TRUE : BooleanValue.FALSE;
            }

        }


        public class FileIsFile : EXPathFileFunction {

            /// <summary>
            /// is-file: false for missing paths and for directories, so a false result cannot tell
            /// the two apart.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)  {
                checkAllowedProtocols(context);
                File f = EXPathFileFunctionSet.toFile(arguments[0].head().getStringValue());
                return f.exists() && f.isFile() ? BooleanValue.TRUE : BooleanValue.FALSE;
            }

        }

        /**
         * Last modified time function.
         */
        public class FileLastModified: EXPathFileFunction {


            /// <summary>
            /// last-modified: converts the file's modification time, read in milliseconds since the
            /// epoch, into a dateTimeStamp.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)  {
                checkAllowedProtocols(context);
                File f = EXPathFileFunctionSet.toExistingFile(arguments[0].head().getStringValue());
                // For example, 86,400,000 milliseconds is one day, so the result would be one day
                // after the epoch instant.
                long millis = f.lastModified();
                return DateTimeValue.EPOCH.add(DayTimeDurationValue.fromMilliseconds(millis));
            }
        }

        /**
         * Line Separator function.
         */
        public class FileLineSeparator : EXPathFileFunction {

            /// <summary>
            /// line-separator: the NEWLINE value, which is also what the *-text-lines writers put
            /// after each line.
            /// </summary>
            public override Saxon.Hej.om.Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                return new StringValue(NEWLINE);
            }
        }

        public class FileList : EXPathFileFunction {


            /// <summary>
            /// list: returns paths relative to the given directory, unlike children, which returns
            /// absolute paths. It can recurse and can filter names with a glob pattern.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                IList<StringValue> values = new List<StringValue>();
                string path = arguments[0].head().getStringValue();
                // The path must exist, and the isDirectory check below rejects plain files with
                // no-dir.
                File source = EXPathFileFunctionSet.toExistingDirectory(path);
                if (!source.isDirectory()) {
                    throw EXPathFileFunctionSet.error("File " + path + " is not a directory", ERROR_PATH_NOT_DIRECTORY);
                }
                bool recursive = false;
                // The recursive flag and the pattern are read by position, so list/3 always has
                // both.
                if (arguments.Length > 1) {
                    recursive = ((BooleanValue)arguments[1].head()).getBooleanValue();
                }
                FilenameFilter filter;
                // The glob is compiled by URIQueryParameters.makeGlobFilter; a null filter means
                // every entry is listed.
                if (arguments.Length > 2) {
                    filter = URIQueryParameters.makeGlobFilter(arguments[2].head().getStringValue());
                } else {
                    filter = null;
                }
                // The recursion starts with an empty prefix, so entries directly under the
                // directory appear as bare names such as "a.xml".
                gatherDirectoryContents(source, "", recursive, filter, values);
                return SequenceExtent.makeSequenceExtent(values);
            }

            /**
            * Gather a list of directory contents, possibly recursively.
            *
            * @param dir     The directory we're scanning
            * @param prefix  The accumulated prefix, which is the path relative to the originally called path.
            * @param recurse True if we are to recurse into child directories.
            * @param filter  If non-null a filter to filter-in matching files.
            * @param result  The accumulated list.
            */

            private static void gatherDirectoryContents(File dir, string prefix, bool recurse, FilenameFilter filter, IList<StringValue> result) {
                // When the filter is the regex kind, it is also used below to test directory
                // names.
                URIQueryParameters.RegexFilter regexFilter = filter as URIQueryParameters.RegexFilter;
                // This filtered listing supplies the entries reported at this level.
                File[] files1 = Objects.requireNonNull(dir.listFiles(filter));
                foreach (File file in files1) {
                    // An entry is kept when there is no regex filter, when it is not a directory,
                    // or when it is a directory whose own name matches the filter.
                    if (regexFilter == null || !file.isDirectory() || regexFilter.matches(file.getName())) {
                        // Builds the path relative to the starting directory: with prefix "sub"
                        // and name "x.txt" the result is "sub" + separator + "x.txt".
                        string childPath = prefix.Length == 0
                                ? file.getName()
                                : prefix + File.separator + file.getName();
                        // Directories get a trailing separator so callers can tell them from
                        // files, for example "sub/" for a subdirectory named sub.
                        if (file.isDirectory()) {
                            childPath = childPath + File.separator;
                        }
                        result.Add(new StringValue(childPath));
                    }
                }
                // Recursion uses an unfiltered listing, so subdirectories are descended into even
                // when their names fail the filter; only their contents are filtered.
                if (recurse) {
                    File[] files = Objects.requireNonNull(dir.listFiles());
                    foreach (File file in files) {
                        if (file.isDirectory()) {
                            string childPath = prefix.Length == 0
                                    ? file.getName()
                                    : prefix + File.separator + file.getName();
                            // The prefix passed down has no trailing separator, which the
                            // concatenation at the next level relies on.
                            gatherDirectoryContents(file, childPath, true, filter, result);
                        }
                    }
                }
            }
        }


        /**
         * Move a file or directory function.
         */
        public class FileMove : EXPathFileFunction {

            /// <summary>
            /// move: renames a file or directory. A directory moved onto an existing directory goes
            /// inside it under its own name. A directory moved to a new path has each of its
            /// children moved into a freshly created directory.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)  {
                checkAllowedProtocols(context);
                File source = toExistingFile(arguments[0].head().getStringValue());
                File target = toFile(arguments[1].head().getStringValue());
                // Directory moves never overwrite: an existing non-directory target is refused
                // with exists.
                if (source.isDirectory()) {
                    if (target.exists()) {
                        if (target.isDirectory()) {
                            // Move the source directory into the existing target directory
                            if (!source.renameTo(new File(target, source.getName()))) {
                                // renameTo reports failure only by returning false, which is
                                // converted here into io-error.
                                throw error("Renaming of " + source.getName() + " failed", ERROR_IO);
                            }
                        } else {
                            throw error("Target of directory move exists and is not a directory", ERROR_PATH_EXISTS);
                        }
                    } else {
                        // Given path doesn't exist; create it and move all
                        // contents of source directory into new target directory
                        if (!target.mkdirs()) {
                                // mkdirs creates the whole target path; the source directory's
                                // children are then moved one at a time.
                                throw error("Creation of " + target + " failed", ERROR_IO);
                        }
                        // Only the children are moved in this branch, so the source directory
                        // itself remains in place, emptied, after a successful move.
                        File[] files = Objects.requireNonNull(source.listFiles());
                        foreach (File file in files) {
                            // A failure partway through stops the loop, so the children moved
                            // before it stay in the new directory.
                            if (!file.renameTo(new File(target, file.getName()))) {
                                throw error("Renaming of " + file + " failed", ERROR_IO);
                            }
                        }
                    }
                } else { // Source is a file
                    if (target.isDirectory()) {
                        // Given a directory, use the original file name in the target directory.
                        target = new File(target, source.getName());
                    }
                    // A file already exists at the target path, so attempt to replace it
                    if (target.exists()) {
                        // Any file already at the target is deleted first, so the rename replaces
                        // it; if the rename then fails, the old target is already gone.
                        if (!target.delete()) {
                            throw error("Deletion of existing file " + target + " failed", ERROR_IO);
                        }
                    }
                    // The rename is the last step, so source and target are both present only
                    // while the delete and the rename run.
                    if (!source.renameTo(target)) {
                        throw error("Moving " + source + " to " + target + " failed ", ERROR_IO);
                    }
                }
                return EmptySequence.INSTANCE;
            }
        }

        /**
         * Obtain filename function.
         */
        public class FileName : EXPathFileFunction {

            /// <summary>
            /// name: the last component of the path after resolution; for "/" and "" it returns the
            /// empty string without touching the file system.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                // The two special cases bypass toFile, which would otherwise resolve "" against
                // the working directory and return that directory's name.
                if (path.Equals("/") || path.Equals("")) {
                    return StringValue.EMPTY_STRING;
                } else {
                    return new StringValue(toFile(path).getName());
                }
            }
        }


        /**
         * Obtain parent function.
         */
        public class FileParent : EXPathFileFunction {

            /// <summary>
            /// parent: same rules as _parent, except that an I/O failure while canonicalizing
            /// raises io-error instead of yielding the empty sequence.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                // "/" is matched literally; other roots are passed to toFile.
                if (path.Equals("/")) {
                    return EmptySequence.INSTANCE;
                }
                // Relative paths are resolved before their parent is taken, so parent("a.txt")
                // yields the working directory with a trailing separator.
                File f = toFile(path);
                try {
                    File parent = new File(f.getParent());
                    return new StringValue(parent.getCanonicalPath() + File.separator);
                } catch (IOException ex) {
                    throw handleIOError(ex);
                }
            }

        }

        /**
         * Path Separator function.
         */
        public class FilePathSeparator : EXPathFileFunction {

            /// <summary>
            /// path-separator: the separator between entries of a path list, which in .NET is ';'
            /// on Windows and ':' on Unix-like systems.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                return new StringValue(Path.PathSeparator.ToString());
            }
        }

        /**
         * Obtain path in native format function.
         */
        public class FilePathToNative : EXPathFileFunction {


            /// <summary>
            /// path-to-native: returns the canonical native path of an existing file, accepting
            /// either a file: URI or a plain path.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)	{
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                File f = null;
                // Only "file:/" URIs take this branch; a URI that fails to parse leaves f null and
                // is retried as an ordinary path below.
                if (path.StartsWith("file:/")) {
                    // new-style file URI
                    try {
                        // A URI that parses but names nothing is refused at once with not-found,
                        // without falling back to path handling.
                        f = new File(new Uri(path, UriKind.RelativeOrAbsolute));
                        if (!f.exists()) {
                            throw EXPathFileFunctionSet.error("No file exists at " + path, ERROR_PATH_NOT_EXIST);
                        }
                    } catch (UriFormatException e) {
                        // treat it as path format, which might accidentally work
                    }
                }
                // Non-URI input goes through toExistingFile, which both resolves relative paths
                // and raises not-found.
                if (f == null) {
                    f = EXPathFileFunctionSet.toExistingFile(path);
                }
                // getCanonicalPath resolves "." and ".." segments and links; an I/O failure
                // becomes io-error through handleIOError.
                try {
                    return new StringValue(f.getCanonicalPath());
                } catch (IOException ex) {
                    throw handleIOError(ex);
                }
            }
        }

        /**
         * Obtain path as a URI function.
         */
        public class FilePathToUri : EXPathFileFunction {

            /// <summary>
            /// path-to-uri: converts a path to a file URI without checking that the file exists,
            /// then escapes characters not allowed in a URI.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)	{
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                Uri uri;
                // Only on a system whose separator is a backslash are paths starting with two
                // slashes of either kind treated as UNC share paths.
                if (File.separator.Equals("\\") && (path.StartsWith("\\\\") || path.StartsWith("//"))) {
                    // Special handling of Windows UNC paths
                    uri = new File(path).toPath().toUri();
                } else {
                    // Other paths are resolved through toFile first, so relative input produces an
                    // absolute URI under the working directory.
                    uri = UriUtils.Normalize(EXPathFileFunctionSet.toFile(path).toURI());
                }


                // Escaping is applied to the whole URI string, so a space in a file name becomes
                // %20 in the returned anyURI.
                return new AnyURIValue(escapeCS(uri.ToString()));
            }


            /// <summary>
            /// Uri.EscapeUriString escapes characters such as spaces but leaves reserved URI
            /// characters like '/' and ':' alone.
            /// </summary>
            private static string escapeCS(string s) {
                return Uri.EscapeUriString(s);
            }

        }


        public class FileReadBinary : EXPathFileFunction {

            /// <summary>
            /// read-binary: returns the bytes of a file, or of a slice given by offset and length,
            /// as base64Binary.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)	{
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                File f = EXPathFileFunctionSet.checkReadSource(path);
                // Offset defaults to 0; the length defaults to everything after the offset, so a
                // 100-byte file with offset 10 reads 90 bytes.
                long offset = 0;
                if (arguments.Length > 1) {
                    offset = ((NumericValue)arguments[1].head()).longValue();
                }
                long length = f.length() - offset;
                // An explicit length replaces the default, and readBinary range-checks it against
                // the file size.
                if (arguments.Length > 2) {
                    length = ((NumericValue) arguments[2].head()).longValue();
                }
                return readBinary(f, path, offset, length);
            }

            private static Base64BinaryValue readBinary(File file, string path, long offset, long length) {
                try {
                    // The size is read again here, and the checks below run against it before any
                    // byte is read.
                    long fsize = file.length();
                    // Negative offsets and lengths are refused with out-of-range before the file
                    // is opened.
                    if (offset < 0) {
                        throw error("Negative offset in binary read:" + offset, ERROR_INDEX_OUT_OF_BOUNDS);
                    }
                    if (length < 0) {
                        throw error("Negative length in binary read:" + length, ERROR_INDEX_OUT_OF_BOUNDS);
                    }
                    // For a 100-byte file, offset 10 with length 95 gives 105, which is more than
                    // 100 and is refused; offset 10 with length 90 is exactly at the end and
                    // allowed.
                    if (offset + length > fsize) {
                        throw error("Length exceeds file length in binary read:" + (offset + length), ERROR_INDEX_OUT_OF_BOUNDS);
                    }
                    // The buffer is sized to the requested length, narrowed to int, and receives
                    // exactly the bytes read.
                    byte[] bytes = new byte[(int)length];
                    // Opened through System.IO directly, read-only, using the resolved path.
                    FileStream bis = System.IO.File.OpenRead(file.getPath());
                    if (offset > 0) {
                        // The stream is freshly opened at position 0, so seeking relative to
                        // Current lands on the absolute offset; Seek returns the new position,
                        // which is checked against the offset.
                        long actual = bis.Seek(offset, SeekOrigin.Current);
                        if (actual != offset) {
                            throw EXPathFileFunctionSet.error("Error skipping content at start of binary: " + actual + " bytes skipped, but requested " + offset, ERROR_IO);
                        }
                    }
                    // A single Read call must fill the whole buffer; fewer bytes than requested
                    // are treated as an io-error.
                    if (bis.Read(bytes, 0, (int)length) != bytes.Length) {
                        bis.Close();
                        throw error("Number of bytes read does not match file length", ERROR_IO);
                    } else {
                        bis.Close();
                    }
                    return new Base64BinaryValue(bytes);
                } catch (IOException ex) {
                    throw EXPathFileFunctionSet.error("Failed to read file " + path, ex, ERROR_IO);
                }
            }
        }

        /**
         * Read text file function.
         */
        public class FileReadText : EXPathFileFunction {

            /// <summary>
            /// read-text: decodes an entire file into one string, UTF-8 by default, checking
            /// characters against the configuration's valid-character rules.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)	{
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                // checkReadSource refuses missing files with not-found and directories with is-dir
                // before the encoding is examined.
                File file = EXPathFileFunctionSet.checkReadSource(path);

                // Defaults: UTF-8 with fallback off, so by default malformed input is rejected
                // rather than replaced.
                string encoding = "UTF-8";
                bool fallback = false;
                // The second argument can be a plain string, which is taken as the encoding, or a
                // map of options. An empty second argument makes head() return null, and neither
                // branch applies.
                if (getArity() == 2) {
                    Item val = arguments[1].head();
                    if (val is StringValue) {
                        encoding = val.getStringValue();
                    } else if (val is MapItem) {
                        // The map is validated against READ_TEXT_OPTION_DETAILS, so only the
                        // encoding and fallback keys are handled below.
                        IDictionary<string, GroundedValue> options = READ_TEXT_OPTION_DETAILS.processSuppliedOptions((MapItem)val, context, 40);
                        GroundedValue encodingVal = MapUtils.Get(options, "encoding");
                        if (encodingVal != null) {
                            encoding = encodingVal.getStringValue();
                        }
                        GroundedValue fallbackVal = MapUtils.Get(options, "fallback");
                        if (fallbackVal != null) {
                            // fallback takes the effective boolean value of the supplied option.
                            fallback = fallbackVal.head().effectiveBooleanValue();
                        }
                    }
                }

                // The encoding is checked when the reader is created, so an unknown encoding
                // raises unknown-encoding before any bytes are decoded.
                TextReader reader =
                        Objects.requireNonNull(EXPathFileFunctionSet.getInputStreamReader(file, encoding, fallback));
                try {
                    // readFile applies the configuration's character checker; with fallback on,
                    // invalid characters are replaced rather than raising an error.
                    string str = UnparsedTextFunction.readFile(context.getConfiguration().getValidCharacterChecker(), reader, fallback).ToString();
                    reader.Close();
                    return new StringValue(str);
                } catch (XPathException e) {
                    // On either failure the reader is closed before the error is raised; a failure
                    // to close is itself reported as io-error with the close message.
                    try {
                        reader.Close();
                    } catch (IOException ex) {
                        throw error("Failed to close file " + file.getAbsolutePath(), e, ERROR_IO);
                    }
                    // A decoding or character error from readFile is re-raised as io-error,
                    // keeping only its message, so the caller does not see the original error
                    // code.
                    throw error(e.Message, ERROR_IO);
                } catch (IOException e) {
                    try {
                        reader.Close();
                    } catch (IOException ex) {
                        throw error("Failed to close file " + file.getAbsolutePath(), e, ERROR_IO);
                    }
                    // Low-level read failures are wrapped with the path in the message and the
                    // original exception as the cause.
                    throw error("Failed to read file " + path, e, ERROR_IO);
                }
            }
        }

        /**
         * Read text file into sequence of lines function.
         */

        public class FileReadTextLines : EXPathFileFunction {

            /// <summary>
            /// read-text-lines: same argument handling as read-text, but returns a lazy sequence
            /// whose lines are read from the file as it is consumed.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                File file = EXPathFileFunctionSet.checkReadSource(arguments[0].head().getStringValue());
                string encoding = "UTF-8";
                bool fallback = false;
                // The option parsing repeats FileReadText's, so the two functions accept the same
                // encodings and fallback settings.
                if (getArity() == 2) {
                    Item val = arguments[1].head();
                    if (val is StringValue) {
                        encoding = val.getStringValue();
                    } else if (val is MapItem) {
                        IDictionary<string, GroundedValue> options = READ_TEXT_OPTION_DETAILS.processSuppliedOptions((MapItem)val, context, 40);
                        GroundedValue encodingVal = MapUtils.Get(options, "encoding");
                        if (encodingVal != null) {
                            encoding = encodingVal.getStringValue();
                        }
                        GroundedValue fallbackVal = MapUtils.Get(options, "fallback");
                        if (fallbackVal != null) {
                            fallback = fallbackVal.head().effectiveBooleanValue();
                        }
                    }
                }

                // The iterator is built here, so the file is opened and the encoding checked
                // during this call, while lines are only read as the LazySequence is consumed.
                return new LazySequence(new TextFileLinesIterator(file, encoding, fallback, context));                
            }
        }

        /**
         * Resolve path function.
         */
        public class FileResolvePath : EXPathFileFunction
            {
            /// <summary>
            /// resolve-path: makes a path absolute against the working directory without checking
            /// that it exists, adding a trailing separator when it names a directory.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                // Relative paths come back canonical, because toFile canonicalizes them; absolute
                // paths keep any "." or ".." segments.
                File f = EXPathFileFunctionSet.toFile(path);
                return new StringValue(f.getAbsolutePath() + (f.isDirectory() ? File.separator : ""));
            }
        }

        /**
         * Obtain size function.
         */
        public class FileSize : EXPathFileFunction {

            /// <summary>
            /// size: byte length of an existing file; a directory reports 0 rather than the total
            /// size of its contents.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                File f = EXPathFileFunctionSet.toExistingFile(path);
                return new Int64Value(f.isDirectory() ? 0 : f.length());
            }
        }

        /**
         * Temporary directory function.
         */
        public class FileTempDir : EXPathFileFunction {

            /// <summary>
            /// temp-dir: the system temporary-directory property, always returned with a trailing
            /// separator.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                // The separator comes from the file.separator system property, not from
                // File.separator, though both name the path separator.
                string s = Saxon.Ejava.lang.System.getProperty("file.separator");
                string tempDir = Saxon.Ejava.lang.System.getProperty("java.io.tmpdir");
                // For example, "/tmp" becomes "/tmp/", while "/tmp/" is left as it is.
                if (!tempDir.EndsWith(s)) {
                    tempDir += s;
                }
                return new StringValue(tempDir);
            }
        }

        /**
         * Write whole file function.
         */
        public class FileWrite : EXPathFileFunction {

            /// <summary>
            /// write: serializes arguments[1] to the file named by arguments[0], replacing any
            /// previous content.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                Sequence sBody = arguments[1];
                SerializationProperties sparams;
                // With a third argument, the element's serialization parameters are used; without
                // one, the configuration's default serialization properties apply, not the fixed
                // xml method used by append.
                if (arguments.Length > 2) {
                    SerializationParamsHandler sph = new SerializationParamsHandler();
                    sph.setSerializationParams((NodeInfo) arguments[2].head());
                    sparams = sph.getSerializationProperties();
                } else {
                    sparams = context.getConfiguration().obtainDefaultSerializationProperties();
                }
                // append is false, so serialize opens the file with FileMode.Create and overwrites
                // it.
                EXPathFileFunctionSet.serialize(context, path, false, sBody, sparams);
                return EmptySequence.INSTANCE;
            }
        }

        /**
         * Write a binary file
         * Two-arg version writes starting from the beginning of the file, three-arg version overwrites starting
         * from the specified offset.
         */
        public class FileWriteBinary : EXPathFileFunction {

            /// <summary>
            /// write-binary: writes a base64Binary value to a file, either replacing it or
            /// overwriting a region at a given offset.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)	{
                checkAllowedProtocols(context);
                string path = arguments[0].head().getStringValue();
                // Both forms first require the parent directory to exist and the path not to be a
                // directory.
                File f = EXPathFileFunctionSet.checkWriteDestination(path);
                byte[] bin = ((Base64BinaryValue)arguments[1].head()).getBinaryValue();
                // The two-argument form truncates and rewrites the file with exactly the supplied
                // bytes.
                if (arguments.Length == 2) {
                    // no offset supplied: use the original implementation
                    try {
                        // FileMode.Create creates a missing file or truncates an existing one
                        // before the bytes are written.
                        FileStream bos = new FileStream(f.getPath(), FileMode.Create);
                        bos.Write(bin);
                        bos.Close();
                    } catch (IOException ex) {
                        throw error("Failed to write to file " + path, ex, ERROR_IO);
                    }
                } else {
                    // offset supplied: read the existing file into memory, extend it if necessary,
                    // write into it, write it out again
                    try {
                        // The offset arrives as an xs:integer and is read with longValue before
                        // any range check.
                        long offset = ((NumericValue)arguments[2].head()).longValue();
                        // Offset must be zero or more; every offset is checked against the size
                        // of an existing file.
                        if (offset < 0) {
                            throw error("Negative offset in binary write:" + offset, ERROR_INDEX_OUT_OF_BOUNDS);
                        }
                        // writeLength is the number of bytes to place at the offset; it also sets
                        // the minimum size of the new buffer.
                        int writeLength = bin.Length;
                        byte[] result;
                        // A missing file skips reading, so the output holds only the new bytes,
                        // preceded by offset zero bytes. For example, offset 4 with 3 bytes on a
                        // missing file writes 4 zero bytes followed by the 3 bytes.
                        if (f.exists()) {
                            // For example, an existing 10-byte file written with 4 bytes at offset
                            // 8 gives a 12-byte buffer: the old bytes 0 to 7, then the new bytes
                            // at 8 to 11.
                            long fsize = f.length();
                            // Writing exactly at the end, where offset equals the size, is allowed
                            // and appends; any larger offset is out-of-range.
                            if (offset > fsize) {
                                throw error("Offset exceeds file length in binary write:" + offset, ERROR_INDEX_OUT_OF_BOUNDS);
                            }
                            // The buffer is the larger of the old size and the end of the new
                            // data, so a write inside the file keeps its length and its trailing
                            // bytes.
                            result = new byte[System.Math.Max((int) fsize, (int)offset + writeLength)];
                            // The whole existing file is read into the start of the buffer before
                            // the new bytes are copied over it.
                            FileStream bis = System.IO.File.OpenRead(f.getPath());
                            // One Read call must return the whole file; a short read is treated as
                            // io-error.
                            if (bis.Read(result) != fsize) {
                                bis.Close();
                                throw error("Number of bytes read does not match file length", ERROR_IO);
                            }
                            bis.Close();
                        } else {
                            // With no existing file, the buffer is exactly offset plus data length
                            // and starts zero-filled.
                            result = new byte[(int)offset + writeLength];
                        }
                        // Overlays the new bytes on the buffer at the offset; bytes before and
                        // after that range keep their old values.
                        Saxon.Ejava.lang.System.arraycopy(bin, 0, result, (int)offset, writeLength);
                        // The merged buffer replaces the file entirely through FileMode.Create.
                        FileStream bos = new FileStream(f.getPath(), FileMode.Create);
                        bos.Write(result);
                        bos.Close();
                    } catch (IOException ex) {
                        throw error("Failed to write to file " + path, ex, ERROR_IO);
                    }
                }
                return EmptySequence.INSTANCE;
            }
        }

        /**
         * Write text file function.
         */
        public class FileWriteText : EXPathFileFunction {

            /// <summary>
            /// write-text: replaces a file's content with one string encoded as requested, UTF-8 by
            /// default.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) {
                checkAllowedProtocols(context);
                // The destination is validated first, so a directory path or a missing parent
                // fails before the encoding is looked at.
                File f = EXPathFileFunctionSet.checkWriteDestination(arguments[0].head().getStringValue());
                string contents = arguments[1].head().getStringValue();
                string encoding = "UTF-8";
                // An empty third argument is detected by comparing with the EmptySequence
                // singleton, which leaves UTF-8 in place.
                if (arguments.Length > 2 && arguments[2] != EmptySequence.INSTANCE) {
                    encoding = arguments[2].head().getStringValue();
                }
                try {
                    // The FileStream truncates the file before the writer is built, so an
                    // unsupported encoding is reported after the target has already been emptied
                    // or created.
                    TextWriter out0 = EXPathFileFunctionSet.newOutputStreamWriter(
                            new FileStream(f.getPath(), FileMode.Create), encoding);
                    out0.Write(contents);
                    out0.Close();
                } catch (UnsupportedEncodingException e) {
                    throw error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
                } catch (FileNotFoundException e) {
                    throw error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
                } catch (IOException e) {
                    throw error("Failed to write to file " + f.getAbsolutePath(), e, ERROR_IO);
                }
                return EmptySequence.INSTANCE;
            }

        }

        /// <summary>
        /// write-text-lines: replaces a file with the given strings, each followed by the platform
        /// line separator.
        /// </summary>
        public class FileWriteTextLines : EXPathFileFunction {


            public override Sequence call(XPathContext context, Sequence[] arguments) {

                checkAllowedProtocols(context);
                File f = EXPathFileFunctionSet.checkWriteDestination(arguments[0].head().getStringValue());
                // Items are taken from an iterator, so the strings are written one by one rather
                // than joined into one string first.
                SequenceIterator contents = arguments[1].iterate();
                string encoding = "UTF-8";
                if (arguments.Length > 2 && arguments[2] != EmptySequence.INSTANCE) {
                    encoding = arguments[2].head().getStringValue();
                }
                try {
                    // As with write-text, FileMode.Create truncates any existing file before the
                    // first line is written.
                    TextWriter out0 =
                            EXPathFileFunctionSet.newOutputStreamWriter(
                                    new FileStream(f.getPath(), FileMode.Create),
                                    encoding);
                    Item item;
                    // Every line, including the last, ends with NEWLINE; an empty sequence
                    // produces an empty file.
                    while ((item = contents.next()) != null) {
                        out0.Write(item.getStringValue());
                        out0.Write(NEWLINE);
                    }
                    out0.Close();
                } catch (UnsupportedEncodingException e) {
                    throw error("Unsupported encoding " + encoding, ERROR_UNKNOWN_ENCODING);
                } catch (FileNotFoundException e) {
                    throw error("Failed to create file", e, ERROR_PATH_NOT_DIRECTORY);
                } catch (IOException e) {
                    throw error("Failed to write to file " + f.getAbsolutePath(), e, ERROR_IO);
                }

                return EmptySequence.INSTANCE;
            }
        }

        /// <summary>
        /// Supplies read-text-lines with its lines: it sets up the reader, URI and character
        /// checker that TextLinesIterator works with.
        /// </summary>
        private class TextFileLinesIterator : TextLinesIterator {
            /// <summary>
            /// The file and encoding are kept on the iterator alongside the reader built from them.
            /// </summary>
            internal File file;
            internal string encoding;

            /// <summary>
            /// The fallback flag is stored in the inherited field and passed to the reader, so
            /// invalid input is handled in the same way as by read-text.
            /// </summary>
            public TextFileLinesIterator(File file, string encoding, bool fallback, XPathContext context) {
                this.encoding = encoding;
                this.fallback = fallback;
                this.file = file;
                // The reader is opened here, so a bad encoding fails as soon as the iterator is
                // built. LineNumberReader wraps it so the base class can read line by line.
                reader = new LineNumberReader(Objects.requireNonNull(
                    EXPathFileFunctionSet.getInputStreamReader(file, encoding, fallback)));
                // The file's URI is stored in the inherited uri field alongside the reader.
                uri = file.toURI();
                // Lines are checked against XML 1.1 character validity, not the configuration's
                // checker that read-text uses.
                checker = IntPredicateLambda.of(XMLCharacterData.isValid11);
                // The reader is handed to arrangeCleanup together with the context, right after it
                // is opened.
                arrangeCleanup(reader, context);
            }
        }

        /// <summary>
        /// Read from the line.separator system property when the class is initialized;
        /// line-separator returns it, and the text-lines writers put it after every line.
        /// </summary>
        public static readonly string NEWLINE = Saxon.Ejava.lang.System.getProperty("line.separator");


    }
}
