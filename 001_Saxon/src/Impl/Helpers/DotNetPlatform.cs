using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;
using Saxon.Ejava.net;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pull;
using Saxon.Hej.regex;
using Saxon.Hej.resource;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Overrides;

namespace Saxon.Impl.Helpers {


    /// <summary>
    /// The DotNetPlatform module encapsulates all the functions that vary from one Saxon product to another.
    /// </summary>
    public class DotNetPlatform : Platform {



        private string resourceLocation;

        public DotNetPlatform() {
            // This registration lets Encoding.GetEncoding resolve legacy code pages that .NET does
            // not include by default. IOUtils.newOutputStreamWriter relies on this.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // The resources might be in either place depending on version of the maven build...
            foreach (string name in Assembly.GetExecutingAssembly().GetManifestResourceNames()) {

                if (name.EndsWith("casevariants.xml")) {
                    resourceLocation = name.Replace("casevariants.xml", "");
                    return;
                }
            }
        }

        public void initialize(Configuration config) {
            config.setCollectionFinder(new CollectionFinder(
                (XPathContext cxt, string uri) => new StandardCollectionFinder().findCollection(cxt, uri)));

            config.setLocalizerFactory(new DotNetLocalizerFactory(config));
        }

        public string getDefaultLanguage() {
            var ci = CultureInfo.CurrentCulture;
            // The invariant culture has no usable language name, so "en" is reported instead.
            if (ci.Equals(CultureInfo.InvariantCulture)) {
                return "en";
            } else {
                return ci.Name;
            }
        }

        public string getDefaultCountry() {
            var ci = CultureInfo.CurrentCulture;
            // RegionInfo cannot be built from a neutral culture such as "fr", so neutral and
            // invariant cultures both report "US".
            if (ci.Equals(CultureInfo.InvariantCulture) || ci.IsNeutralCulture) {
                return "US";
            } else {
                var region = new RegionInfo(ci.Name);
                return region.TwoLetterISORegionName;
            }
        }

        /// <summary>
        /// Ask whether this is a Java platform
        /// </summary>
        public bool isJava() {
            return false;
        }

        /// <summary>
        /// Ask whether this is a .NET platform
        /// </summary>
        /// <returns>true, always, for this class (it's a .NET platform)</returns>
        public bool isDotNet() {
            return true;
        }

        /// <summary>
        /// Get the version number of the platform, for example "8.1". In Java this is the version of the JDK;
        /// In .NET it is the version of the CLR
        /// </summary>
        /// <returns>the version number of the underlying platform</returns>
        public string getPlatformVersion() {
            string osInfo = "";
            if (OperatingSystem.IsWindows()) {
                osInfo = " on Windows " + Environment.OSVersion.Version;
            }
            else if (OperatingSystem.IsMacOS()) {
                osInfo = " on MacOS";
            }
            else if (OperatingSystem.IsLinux()) {
                osInfo = " on Linux";
            }
            return ".NET " + Environment.Version + osInfo;
        }

        /// <summary>
        /// Get a string to identify the platform on which this Saxon instance is running
        /// </summary>
        /// <returns>the string "CS"</returns>
        public string getPlatformSuffix() {
            return "CS";
        }

        /// <summary>
        /// Determine if this platform is running on Windows
        /// </summary>
        /// <returns>true if the operating system is Windows</returns>
        public bool isWindows() {
            return OperatingSystem.IsWindows();
        }

        /// <summary>
        /// Determine if the ICU collator is available
        /// </summary>
        /// <returns>true, always</returns>
        public bool hasICUCollator() {
            return true;
        }

        /// <summary>
        /// Determine if the ICU number formatter is available.
        /// </summary>
        /// <returns>false, always</returns>
        public bool hasICUNumberer() {
            return false;
        }


        /// <summary>
        /// Make a collator from a collation URI and its parameters
        /// </summary>
        /// <param name="config">The Saxon configuration</param>
        /// <param name="props">the parameters of the collation URI</param>
        /// <param name="uri">the collation URI</param>
        /// <returns>a StringCollator that implements the collation</returns>

        public StringCollator makeCollation(Configuration config, Properties props, string uri) {
            return DotNetCollationFactory.makeCollation(config, uri, props);
        }

            /// <summary>
            /// Ask whether a given collation can return collation keys
            /// </summary>
            /// <param name="collation">the collation in question</param>
            /// <returns>true if the collation can supply a collation key representing a string (typically
            /// in a binary form) which can be compared with other collation keys generated using the same
            /// collation. In this case the getCollationKey() method can be called to generate such a key.
            /// For example, the ICU collations have this capability while the Java String collator does not.
            /// Note that the test is whether a collation key can be returned, not whether it will. Some
            /// collations can return collation keys under some circumstances only.</returns>
        public bool canReturnCollationKeys(StringCollator collation) {
            return true;
        }

        public StringCollator makeUcaCollator(string uri, Configuration config) {
            return DotNetCollationFactory.makeCollation(config, uri, (Properties)null);
        }


        /// <summary>
        /// Compile a regular expression using the engine selected by the flags or by the configuration.
        /// </summary>
        /// <param name="regex">the regular expression to be compiled (in XPath/XSD syntax)</param>
        /// <param name="flags">the flags to use when compiling the expression. Note that as well as the standard
        /// flags defined in XPath/XSD syntax, additional flags after a semicolon are recognized: "j" means use the JDK-style
        /// regex engine, "n" means use the .NET engine, "s" means use the Saxon engine.</param>
        /// <param name="hostLanguage">the host language making the call, for example XPath or XSLT</param>
        /// <param name="warnings">if a list is supplied, any warnings generated by the regular expression compiler
        /// are added to the list as strings. If no list is supplied, such warnings are ignored.</param>
        /// <param name="config">The Saxon configuration</param>
        /// <returns>an object representing the compiled regular expression. The object returned will always be an
        /// instance of <see cref="Saxon.Hej.regex.RegularExpression"/>.</returns>

        public RegularExpression compileRegularExpression(Configuration config, UnicodeString regex, string flags, string hostLanguage, IList<string> warnings) {
            // Engine letters are read only after a semicolon in the flags. For example, "s;j"
            // selects the Java-style engine with flags "s". If no letter is given, the configured
            // default decides: "N" selects .NET, "J" selects Java, and anything else selects the
            // Saxon engine. If both j and n are present, j wins by branch order.
            bool useJava = false;
            bool useDotNet = false;
            bool useSaxon = false;

            int scFlags = flags.IndexOf(';');

            if (scFlags >= 0) {
                // The search starts at the semicolon, so standard flags before it, such as "s",
                // are not mistaken for engine letters.
                useJava = flags.IndexOf('j', scFlags) >= 0;
                useDotNet = flags.IndexOf('n', scFlags) >= 0;
                useSaxon = flags.IndexOf('s', scFlags) >= 0;
            }

            if (!(useJava || useDotNet || useSaxon)) {
                string defaultRegexEngine = config.getDefaultRegexEngine();
                if ("N".Equals(defaultRegexEngine)) {
                    useDotNet = true;
                } else if ("J".Equals(defaultRegexEngine)) {
                    useJava = true;
                }
            }

            if (useJava) {
                if (scFlags >= 0) {
                    // The engine suffix is stripped before compiling. The Saxon engine below
                    // receives the flags unchanged.
                    flags = flags.Substring(0, scFlags);
                }
                return new JavaRegularExpression(regex, flags);
            } else if (useDotNet) {
                if (scFlags >= 0) {
                    flags = flags.Substring(0, scFlags);
                }
                return new JavaRegularExpression(regex, flags);
            } else {
                return new ARegularExpression(regex, flags, hostLanguage, warnings, config);
            }
        }

        /// <summary>
        /// Get the ExternalObjectType corresponding to a given URI and local name in a .NET environment
        /// </summary>
        /// <param name="config">The Saxon configuration</param>
        /// <param name="uri">the namespace URI of the type</param>
        /// <param name="localName">the local name of the type</param>
        /// <returns>the ExternalObjectType, or null if no type is found</returns>

        public ExternalObjectType getExternalObjectType(Configuration config, NamespaceUri uri, string localName) {
            // This throws for every input; no external object types are resolved on this platform.
            throw new IllegalArgumentException("Type is not in .NET namespace");
        }


        /// <summary>
        /// Get the directory in which the software is installed. In the .NET implementation this will
        /// return a null value.
        /// </summary>
        /// <param name="edition">The edition for which the installation directory is required</param>
        /// <param name="config">The Saxon configuration</param>
        /// <returns>null, always</returns>

        public string getInstallationDirectory(string edition, Configuration config) {
            return null;
        }

        /// <summary>
        /// Register all the standard object models supported in the .NET environment with the configuration.
        /// </summary>
        public void registerAllBuiltInObjectModels(Configuration config) {
            // No-op: this is done automatically on demand when it's known able to succeed
        }
        
        /// <summary>
        /// Set the default SAXParserFactory to be used when parsing stylesheets using the built-in
        /// .NET environment
        /// </summary>
        /// <param name="config">The Saxon configuration</param>
        public void setDefaultSAXParserFactory(Configuration config)
        {
            // No-op
        }

            /// <param name="retainedStaticContext">the static context</param>
            /// <param name="sc">the static context within which the assertion is made</param>
            /// <returns>true if JAXP should be tested</returns>

        public bool JAXPStaticContextCheck(RetainedStaticContext retainedStaticContext, StaticContext sc) {
            return false;
        }

        /// <summary>
        /// Create a StandardModuleURIResolver for the configuration
        /// </summary>
        /// <param name="config">The Saxon configuration</param>
        /// <returns>a new StandardModuleURIResolver</returns>
        public ModuleURIResolver makeStandardModuleURIResolver(Configuration config)
        {
            return new StandardModuleURIResolver(config);
        }

        public IDynamicLoader getDefaultDynamicLoader() {
            return new DynamicLoader();
        }

        /// <summary>
        /// List the names of the resources embedded in the assembly on the console.
        /// </summary>

        public void showEmbeddedResources() {
            foreach (string s in Assembly.GetExecutingAssembly().GetManifestResourceNames()) {
               Console.WriteLine("Resource: " + s);
            }
        }

        /// <summary>
        /// Get resource associated with the assembly.
        /// </summary>
        /// <param name="filename">the name of the resource</param>
        /// <param name="messages">a list (possibly null) to be populated with warning messages</param>

        public Stream locateResource(string filename, IList<string> messages) {
            var thisExe = Assembly.GetExecutingAssembly();
            // Three names are tried in order: the name as given, then the name with backslashes on
            // Windows, then the name with '/' replaced by '.'. For example, "a/b.xml" becomes
            // prefix + "a.b.xml", matching how manifest names separate folders. The result is null
            // if none exists.
            Stream stream = thisExe.GetManifestResourceStream(resourceLocation + filename);
            if (stream != null) {
                return stream;
            }

            if (OperatingSystem.IsWindows() && filename.Contains("/")) {
                String filename2 = filename.Replace("/", "\\");
                stream = thisExe.GetManifestResourceStream(resourceLocation + filename2);
                if (stream != null) {
                    return stream;
                }
            }

            Stream stream2 = thisExe.GetManifestResourceStream(resourceLocation + filename.Replace('/', '.'));
            if (stream2 != null) {
                return stream2;
            }

            return null;
        }

        /// <summary>
        /// An ActiveSource is returned unchanged, and a StreamSource becomes a PullSource over an
        /// XmlReader. Any other kind of Source yields null.
        /// </summary>
        public ActiveSource resolveSource(Source source, ParseOptions options, Configuration config) {
            if (source is ActiveSource) {
                return (ActiveSource) source;
            }

            if (source is StreamSource) {
                Stream inputStream = ((StreamSource) source).getInputStream();

                // XInclude is rejected with FODC0013 before any reader is created.
                if (options != null && options.isXIncludeAware()) {
                    throw new XPathException("No XInclude processor is available in SaxonCS",
                        "FODC0013");
                }

                var resolver = new Saxon.Callbacks.XmlResolverWrappingResourceResolver(config.getResourceResolver());
                // DTDs are parsed so entity references expand. Entity expansion is capped at
                // 100000 characters. CloseInput makes the reader close the stream it is given,
                // including one opened from the system ID. The resolver wraps the configured
                // resource resolver.
                var readerSettings = new XmlReaderSettings {
                    DtdProcessing = DtdProcessing.Parse,
                    MaxCharactersFromEntities = 100000,
                    CloseInput = true,
                    XmlResolver = resolver
                };

                if (options != null && options.getDTDValidationMode() == Validation.STRICT) {
                    // must use Parse, not DTD, because of entity references
                    readerSettings.ValidationType = ValidationType.DTD;
                }

                XmlReader reader;

                // Input is taken in this order: the stream, then the reader, then the system ID.
                if (inputStream != null) {
                    reader = XmlReader.Create(inputStream, readerSettings, source.getSystemId());
                }
                else if (((StreamSource)source).getReader() != null) {
                    reader = XmlReader.Create(((StreamSource)source).getReader(), readerSettings, source.getSystemId());
                }
                else {
                    String systemId = source.getSystemId();
                    if (systemId == null) {
                        throw new IllegalArgumentException(
                            "Supplied StreamSource includes no stream, reader, or URI");
                    }


                    Stream stream;
                    try {
                        URL url = new URL(new Uri(systemId));
                        stream = url.openStream();
                    }
                    catch (Exception) {
                        // Any failure to open the URI is reported as an XPathException naming it;
                        // the original exception is not kept.
                        throw new XPathException("Unable to retrieve URI " + systemId);
                    }


                    reader = XmlReader.Create(stream,  readerSettings, source.getSystemId());
                }

                if (reader == null) {
                    throw new IllegalArgumentException("Unable to establish an XmlReader for supplied Source");
                }

                // The same resolver serves DTD lookups in the pull provider. Under strict DTD
                // validation, ignorable whitespace is dropped.
                var ds = new DotNetPullProvider(reader) { DtdResolver = resolver };
                ds.setBaseURI(source.getSystemId());
                if (options != null && options.getDTDValidationMode() == Validation.STRICT) {
                    ds.IgnoreIgnorableWhitespace = true;
                    ds.DocTypeOk = false;
                }

                PullSource ps = new PullSource(ds);
                ps.setSystemId(source.getSystemId());
                return ps;
            }

            return null;
        }

        public static System.Xml.XmlResolver getXmlResolverFromResourceResolver(JJ_ResourceResolver resourceResolver) {
            // Catalog resolvers supply their own XmlResolver; every other resolver is wrapped.
            if (resourceResolver is Callbacks.CatalogResourceResolver) {
                return ((Callbacks.CatalogResourceResolver) resourceResolver).GetEntityResolver().GetXmlResolver();
            }
            return new Saxon.Callbacks.XmlResolverWrappingResourceResolver(resourceResolver);
        }
    }

    /// <summary>
    /// Public identifiers beginning "-//" resolve to null. A null base URI is replaced by the one
    /// given at construction. The parameter shadows the field, hence this.baseUri.
    /// </summary>
    public class TracingXmlResolver : XmlUrlResolver {
        private readonly Uri baseUri;
        public TracingXmlResolver(Uri baseURI) {
            this.baseUri = baseURI;
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri) {
            if (relativeUri.StartsWith("-//")) {
                return null;
            }

            if (baseUri == null) {
                baseUri = this.baseUri;
            }
            return base.ResolveUri(baseUri, relativeUri);

        }
    }
}
