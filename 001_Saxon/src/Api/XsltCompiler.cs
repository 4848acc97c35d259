using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using Saxon.Api.Support;
using Saxon.Callbacks;
using Saxon.Ejava.util.function;
using Saxon.Ejavax.xml.soap;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.sax;
using Saxon.Ejavax.xml.transform.stax;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.pull;
using Saxon.Hej.s9api;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.trans.packages;
using Saxon.Hej.tree;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.jiter;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Hej.z;
using Action = Saxon.Hej.s9api.Action;
using AttributeMap = Saxon.Hej.om.AttributeMap;
using NodeInfo = Saxon.Hej.om.NodeInfo;
using Predicate = System.Predicate<Saxon.Api.XdmNode>;

namespace Saxon.Api
{
    /// <summary>
    /// An <c>XsltCompiler</c> object allows XSLT 3.0 stylesheets to be compiled.
    /// </summary>
    /// <remarks>
    /// <para>To construct an <c>XsltCompiler</c>, use the factory method <see cref="Processor.NewXsltCompiler"/>.</para>
    /// <para>An <c>XsltCompiler</c> may be used repeatedly to compile multiple stylesheets. Any changes made to the
    /// <c>XsltCompiler</c> (that is, to the static context) do not affect stylesheets that have already been compiled.
    /// An <c>XsltCompiler</c> may be used concurrently in multiple threads, but it should not then be modified once
    /// it has been used to compile a stylesheet.</para>
    /// </remarks>

    [Serializable]
    public class XsltCompiler
    {
        private Processor processor;
        private Uri baseUri;
        private Saxon.Hej.s9api.XsltCompiler jXsltCompiler;
        private ResourceResolver resourceResolver;
        private IDictionary<QName, XdmValue> variableList = new Dictionary<QName, XdmValue>();

        private ErrorReporter _errorReporter;
        private XsdSchema _usedSchema;

        /// <summary>
        /// Create XsltCompiler object using the factory method <see cref="Processor.NewXsltCompiler"/> rather than
        /// calling this constructor directly.
        /// </summary>
        /// <param name="processor">The processor object</param>
        internal XsltCompiler(Processor processor)
        {
            // This runs once per compiler, so includes and imports resolve through the
            // processor-wide resolver until StylesheetModuleResolver is set. The field is left
            // null, so Compile(Uri) reads the URI itself instead of asking a resolver.
            this.processor = processor;
            jXsltCompiler = processor.JProcessor.newXsltCompiler();
            jXsltCompiler.getUnderlyingCompilerInfo()
                .setResourceResolver(processor.Implementation.getResourceResolver());
            this.resourceResolver = null;
        }

        /// <summary>
        /// Set the base URI of the XSL Transformation, typically the URI where the stylesheet is located. This is used for resolving any relative references.
        /// </summary>
        public Uri BaseUri
        {
            get { return baseUri; }
            set { baseUri = value; }
        }


        /// <summary>
        /// The default collation is the collation that is used when no collation is specified, explicitly or implicitly, for an operation
        /// such as comparison of values.<br/>
        /// The collation name {http://www.w3.org/2005/xpath-functions/collation/codepoint} is implicitly available
        /// for use whether or not it has been explicitly declared.
        /// The name of the default collation must always identify a collation that is present in the static context,
        /// failing which a static error is reported (err:XPST0081).
        /// </summary>
        public String DefaultCollationName
        {
            get { return jXsltCompiler.getDefaultCollation(); }
            set { jXsltCompiler.declareDefaultCollation(value); }
        }

        /// <summary>
        /// Gets the Processor used to construct this XsltCompiler.
        /// </summary>
        /// <remarks>The Processor defines the scope of XML and XPath processing; it is the place where
        /// various configuration options are held, and where certain shared resources such as the Name Pool and Document Pool
        /// are held.</remarks>
        public Processor Processor
        {
            get { return processor; }
        }

        /// <summary>
        /// Get or set the StylesheetModuleResolver, a user-defined
        /// component that is use to interpret relative URLs used within the XSL stylesheet. The default is null.
        /// </summary>
        /// <remarks>
        /// <para>If set to non-null value this is used for resolving URIs in all XSL instructions that reference
        /// an external resource, for example xsl:include, xsl:import, and the doc() function.</para>
        /// <para>A default resolver will be used if no value is set by the user.</para>
        /// </remarks>
        public ResourceResolver StylesheetModuleResolver
        {
            get { return resourceResolver; }

            set
            {
                resourceResolver = value;
                // The delegate is stored as given, so the getter returns the same object.
                // Compile(Uri) tests this field, not the wrapped copy handed to the underlying
                // compiler.
                jXsltCompiler.setResourceResolver(new JResourceResolverWrappingCS(value, processor.Implementation));
            }
        }

        ///<summary>
        /// Get or set a boolean to indicate whether the XSLT code should be compiled with schema-awareness enabled.
        ///</summary>
        public bool SchemaAware
        {
            get { return jXsltCompiler.isSchemaAware(); }
            set { jXsltCompiler.setSchemaAware(value); }
        }

        /// <summary>
        /// Set the <see cref="Api.XsdSchema"/> to be used by the XsltCompiler when
        /// compiling the stylesheet. Setting a value for this property automatically sets <see cref="SchemaAware"/> to true.
        /// </summary>
        public XsdSchema Schema
        {
            get { return _usedSchema; }
            set
            {
                // Schema-awareness is switched on before the schema is preloaded. It stays on even
                // if reading value.UnderlyingSchema then fails.
                SchemaAware = true;
                jXsltCompiler.getUnderlyingCompilerInfo().preLoadSchema("", value.UnderlyingSchema);
                _usedSchema = value;
            }
        }

        /// <summary>
        /// Ask whether assert instructions in the stylesheet are to be enabled.
        /// </summary>
        /// <returns>the value of the assertions flag</returns>
        public bool AssertionsEnabled
        {
            get { return jXsltCompiler.isAssertionsEnabled(); }
            set { jXsltCompiler.setAssertionsEnabled(value); }
        }

        /// <summary>
        /// If true, indicates that the stylesheet is to be compiled in a mode that
        /// allows it to reference components in a library package by means of links resolved at load time,
        /// rather than links embedded within the stylesheet package at compile time.
        /// </summary>
        /// <returns>true if relocatable code is to be generated</returns>
        public bool Relocatable
        {
            get { return jXsltCompiler.isRelocatable(); }
            set { jXsltCompiler.setRelocatable(value); }
        }

        /// <summary>
        /// Determine whether the XSLT stylesheet is to be compiled to the rules of an Enterprise Edition (EE) processor,
        /// which is required if schema-awareness or streaming support is required.
        /// </summary>
        public String TargetEdition
        {
            get { return jXsltCompiler.getTargetEdition(); }
            set { jXsltCompiler.setTargetEdition(value); }
        }

        /// <summary>
        /// Switch on or off fast compilation. By default the XSLT compiler does a significant
        /// number of rewrites to the compiled code. This option disables some of these rewrites.
        /// Under fast compilation, the stylesheet runs slower but the compilation is significantly
        /// quicker.
        /// </summary>
        public bool FastCompilation
        {
            get { return jXsltCompiler.isFastCompilation(); }
            set { jXsltCompiler.setFastCompilation(value); }

        }

        /// <summary>
        /// Say which version of XSLT the stylesheet must conform to.
        /// </summary>
        /// <returns>the XSLT version required</returns>
        public String XsltLanguageVersion
        {
            get { return jXsltCompiler.getXsltLanguageVersion(); }
            set { jXsltCompiler.setXsltLanguageVersion(value); }
        }

        /// <summary>
        /// Get or set whether just-in-time compilation is enabled.
        /// </summary>
        public bool JustInTimeCompilation
        {
            get { return jXsltCompiler.isJustInTimeCompilation(); }
            set { jXsltCompiler.setJustInTimeCompilation(value); }
        }

        /// <summary>
        /// Set an error reporter to be notified of compile-time errors. When a compile-time error is detected,
        /// this reporter is notified in addition to the throwing of an exception.
        /// </summary>
        public ErrorReporter ErrorReporter
        {
            get
            {
                return _errorReporter;
            }
            set
            {
                _errorReporter = value;
                // The getter returns the delegate exactly as supplied; only the wrapper is passed
                // down.
                jXsltCompiler.setErrorReporter(new ErrorReporterWrapper(value));
            }
        }

        /// <summary>
        /// Compile a stylesheet.
        /// </summary>
        /// <param name="input">A Stream containing the source XML document
        /// holding the stylesheet code. If a <see cref="BaseUri"/> has been set, it is used
        /// as the system identifier of the stylesheet.</param>
        public XsltExecutable Compile(Stream input)
        {
            StreamSource ss = new StreamSource(input);
            // The system identifier is what relative xsl:include and xsl:import hrefs resolve
            // against. With no BaseUri set, the source has none.
            if (baseUri != null)
            {
                ss.setSystemId(baseUri.ToString());
            }
            // InternalProcessor is set on every executable built here because
            // XsltExecutable.GetGlobalParameters reads processor.Implementation.
            XsltExecutable exec = new XsltExecutable(jXsltCompiler.compile(ss)) { InternalProcessor = processor };
            return exec;
        }


        /// <summary>
        /// Compile a stylesheet.
        ///  </summary>
        /// <param name="input">An Stream object respresenting the stylesheet code</param>
        /// <param name="baseUri">The baseUri which will be used as the system identifier of the stylesheet.
        /// It must not be null.</param>

        public XsltExecutable Compile(Stream input, Uri baseUri)
        {
            // The explicit baseUri overrides the BaseUri property. AbsoluteUri needs an absolute
            // Uri: a relative one throws InvalidOperationException and null throws
            // NullReferenceException.
            var ss = new StreamSource(input, baseUri.AbsoluteUri);
            XsltExecutable exec = new XsltExecutable(jXsltCompiler.compile(ss)) { InternalProcessor = processor };
            return exec;
        }


        /// <summary>
        /// This is used by Compile(Uri) for resolver streams. A non-null theBaseUri wins over the
        /// BaseUri property; if both are null, no system id is set.
        /// </summary>
        internal XsltExecutable Compile(Stream input, String theBaseUri, bool closeStream)
        {
            var ss = new StreamSource(input);
            if (theBaseUri != null)
            {
                ss.setSystemId(theBaseUri);
            }
            else if (baseUri != null)
            {
                ss.setSystemId(baseUri.ToString());
            }

            Saxon.Hej.s9api.XsltExecutable e = jXsltCompiler.compile(ss);
            // The stream is closed only after compile returns. If compile throws, this line is
            // never reached.
            if (closeStream)
            {
                input.Close();
            }

            return new XsltExecutable(e) { InternalProcessor = processor };
        }


        /// <summary>
        /// Compile an XSLT library package.
        /// </summary>
        /// <remarks>
        /// <para>The returned <c>XsltPackage</c> may be imported into other packages, or dynamically linked into an
        /// executable.</para>
        /// </remarks>
        /// <param name="input">Stream to read the package from</param>
        /// <returns>An <c>XsltPackage</c> representing the compiled package.</returns>
        /// <exception cref="StaticError">If compilation of the package fails.</exception>

        public XsltPackage CompilePackage(Stream input)
        {
            var ss = new StreamSource(input);
            if (baseUri != null)
            {
                ss.setSystemId(baseUri.ToString());
            }

            // No InternalProcessor is needed here: the package keeps the processor passed to its
            // constructor.
            return new XsltPackage(processor, jXsltCompiler.compilePackage(ss));
        }


        /// <summary>
        /// Compile an XSLT library package.
        /// </summary>
        /// <remarks>
        /// <para>The returned <c>XsltPackage</c> may be imported into other packages, or dynamically linked into an
        /// executable.</para>
        /// </remarks>
        /// <param name="input">Stream to read the package from</param>
        /// <param name="baseUri">The baseUri which serves as the system identifier of this package.
        /// It must not be null.</param>
        /// <returns>An <c>XsltPackage</c> representing the compiled package.</returns>
        /// <exception cref="StaticError">If compilation of the package fails.</exception>

        public XsltPackage CompilePackage(Stream input, Uri baseUri)
        {
            var ss = new StreamSource(input, baseUri.AbsoluteUri);
            return new XsltPackage(processor, jXsltCompiler.compilePackage(ss));
        }

        /// <summary>
        /// Import an XSLT library package. This method can be used to generate
        /// stylesheets that import previously-compiled library packages.
        /// </summary>
        /// <param name="thePackage">The package to be imported</param>
        /// <exception cref="SaxonApiException">If the package being imported was not
        /// compiled on the same Processor.</exception>

        public void ImportPackage(XsltPackage thePackage)
        {
            // This is a reference comparison. A package from any other Processor instance is
            // rejected, even one with the same settings.
            if (thePackage.Processor != processor)
            {
                throw new SaxonApiException(
                    "The imported package and the XsltCompiler must belong to the same Processor");
            }

            // The package is registered under its own name and version. Use the three-argument
            // overload to register it under another name or version.
            GetUnderlyingCompilerInfo().getPackageLibrary().addPackage(thePackage.getUnderlyingPreparedPackage());
        }

        /// <summary>
        /// Import an XSLT library package, using an explicit name and version number under which the package
        /// is to be known in this compilation.
        /// </summary>
        /// <param name="thePackage">The package to be imported</param>
        /// <param name="packageName">The name under which it is imported.
        /// This may be different from the name under which it was exported. If null, the package's own name is used.</param>
        /// <param name="version">The version number under which it is imported. This may be
        /// different from the actual version number of the package. If null, the package's own version is used.</param>
        /// <exception cref="SaxonApiException">If the imported package is
        /// incorrect, or if the package being imported was not
        /// compiled on the same Processor.</exception>

        public void ImportPackage(XsltPackage thePackage, string packageName, string version)
        {
            if (thePackage.Processor != processor)
            {
                throw new SaxonApiException(
                    "The imported package and the XsltCompiler must belong to the same Processor");
            }

            try
            {
                PackageDetails pack = new PackageDetails();
                // A null name or version falls back to the package's own. For example, package "p"
                // version "1.0" imported with (null, "2.0") becomes known here as "p" version
                // "2.0".
                if (packageName == null)
                {
                    packageName = thePackage.PackageName;
                }

                if (version == null)
                {
                    version = thePackage.Version;
                }

                pack.nameAndVersion = new VersionedPackageName(packageName, version);
                pack.loadedPackage = thePackage.getUnderlyingPreparedPackage();
                jXsltCompiler.getUnderlyingCompilerInfo().getPackageLibrary().addPackage(pack);
            }
            catch (SaxonApiException)
            {
                // A SaxonApiException is rethrown unchanged so it is not wrapped twice. Any other
                // exception is wrapped.
                throw;
            }
            catch (Exception e)
            {
                throw new SaxonApiException(e);
            }
        }

        /// <summary>
        /// Import an XSLT library package compiled into a SEF file.
        /// </summary>
        /// <remarks>
        /// <para>The returned <c>XsltPacakage</c> may be imported into another package using
        /// <see cref="ImportPackage(XsltPackage)"/>, or linked into a 3.0 stylesheet
        /// that uses (directly or indirectly) components of the package using <see cref="LoadExecutablePackage"/></para>
        /// </remarks>
        /// <param name="location">URI identifying the location of the SEF file.</param>
        /// <returns>The loaded XSLT package.</returns>
        /// <exception cref="StaticError">if the SEF file cannot be
        /// loaded, or if it contains a package whose dependencies cannot be satisfied.</exception>
        public XsltPackage LoadLibraryPackage(Uri location)
        {
            Saxon.Hej.s9api.XsltPackage pkg = jXsltCompiler.loadLibraryPackage(location);
            return new XsltPackage(processor, pkg);
        }

        /// <summary>
        /// Load an XSLT exceutable package from a SEF file in preparation for executing it.
        /// </summary>
        /// <param name="location">URI identifying the location of the SEF file.</param>
        /// <returns>The linked executable.</returns>
        /// <exception cref="SaxonApiException">if the SEF file cannot be loaded, if its top level is not an executable package,
        /// or if any of the imports declared in the stylesheet package cannot be satisfied.</exception>
        public XsltExecutable LoadExecutablePackage(Uri location)
        {
            // Link already attaches the package's processor, which ImportPackage-style checks
            // require to be this one. It is set again here so the executable always reports this
            // compiler's processor.
            XsltExecutable executable = LoadLibraryPackage(location).Link();
            executable.InternalProcessor = processor;
            return executable;
        }

        /// <summary>
        /// Get the underlying Saxon Hej.trans.CompilerInfo object, which contains additional configuration settings and components for
        /// use when compiling XSLT stylesheets.
        /// </summary>
        /// <remarks>
        /// Note: the detailed API of CompilerInfo is subject to change from one release to another, and may not be stable.
        /// </remarks>

        public CompilerInfo GetUnderlyingCompilerInfo()
        {
            return this.jXsltCompiler.getUnderlyingCompilerInfo();
        }

        private Saxon.Hej.s9api.XsltCompiler Implementation
        {
            get { return this.jXsltCompiler; }
        }

        /// <summary>
        /// Set the value of a static parameter in the configuration of the stylesheet to be compiled. (Static parameters, defined
        /// in XSLT 3.0, are like global variables in the stylesheet, except that they can be set from outside.). The parameter is added
        /// to the configuration at compile time; it replaces any existing value of the parameter that has
        /// been previously set.
        /// </summary>
        /// <param name="name">The name of the parameter being defined</param>
        /// <param name="value">The value of the parameter being defined, or null to remove a previously set value</param>

        public void SetParameter(QName name, XdmValue value)
        {
            // Null means remove. The compiler info is told to drop the parameter only when the
            // name was set through this method. Otherwise nothing is sent.
            if (value == null)
            {
                if (variableList.ContainsKey(name))
                {
                    variableList.Remove(name);
                    // remove the assignment of value to the variable name in the configuration

                    GetUnderlyingCompilerInfo().setParameter(name.GetStructuredQName(), null);
                }
            }
            else
            {
                // A second call with the same name replaces both the local entry and the
                // configured value.
                variableList[name] = value;
                // add the assignment of value to the variable name in the configuration
                GetUnderlyingCompilerInfo().setParameter(name.GetStructuredQName(), value.value);
            }
        }

        /// <summary>
        /// Remove all parameters previously added using <see cref="SetParameter"/>
        /// </summary>

        public void ClearParameters()
        {
            jXsltCompiler.clearParameters();
        }

        /// <summary>
        /// Compile a stylesheet.
        /// </summary>
        /// <param name="input">The TextReader that reads the source XML document holding the
        /// stylesheet code</param>

        public XsltExecutable Compile(TextReader input)
        {
            var source = new StreamSource(input);
            if (baseUri != null)
            {
                source.setSystemId(baseUri.ToString());
            }

            XsltExecutable exec = new XsltExecutable(jXsltCompiler.compile(source)) { InternalProcessor = processor };
            return exec;
        }

        /// <summary>
        /// Compile a stylesheet supplied as a URI. If a <see cref="StylesheetModuleResolver"/> is set,
        /// it is used to obtain the stylesheet.
        /// </summary>
        /// <param name="uri">A URI reference identifying the resource holding the source text of the XSLT stylesheet.</param>
        /// <returns>The resulting executable.</returns>
        public XsltExecutable Compile(Uri uri)
        {
            XsltExecutable exec;
            StreamSource source;
            XdmNode node;
            ResourceRequest request = new ResourceRequest();
            request.Uri = uri;
            // Nature marks the request as one for an XSLT stylesheet, so a shared resolver can
            // tell it apart from other resource kinds.
            request.Nature = NamespaceConstant.XSLT;

            IResource resource = resourceResolver?.Invoke(request);
            if (resource == null)
            {
                // With no resolver, or one that declines, the URI itself is the system id, so
                // relative includes resolve against it.
                source = new StreamSource(uri.ToString());
                exec = new XsltExecutable(jXsltCompiler.compile(source));
            }
            else
            {
                // The resolver's result is dispatched on its runtime type. Every branch must
                // assign exec or throw.
                if (resource is TextResource)
                {
                    TextResource textResource = (TextResource)resource;
                    if (textResource.hasStream())
                    {
                        // For a stream, the requested uri becomes the base URI, and the stream is
                        // closed after compiling.
                        exec = Compile(textResource.InputStream, uri.ToString(), true);
                    }
                    else
                    {
                        // For a reader, as for a stream, the requested uri becomes the base URI.
                        exec = new XsltExecutable(jXsltCompiler.compile(new StreamSource(textResource.TextReader, uri.ToString())));
                    }
                }
                else if (resource is XmlReaderResource)
                {
                    XmlReaderResource v2 = (XmlReaderResource)resource;
                    // The base URI comes from the XmlReader, or else from BaseUri. With neither,
                    // ArgumentNullException is thrown.
                    exec = Compile(v2.XmlReader);
                }
                else
                {
                    // Any other resource must yield a node; an atomic or absent item is rejected.
                    node = resource.GetXdmItem() as XdmNode;
                    if (node != null)
                    {
                        exec = Compile(node);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid type of result from URI resolver");
                    }
                }
            }

            // This covers the no-resolver branch, whose executable has no processor yet. It
            // repeats the assignment for the others.
            exec.InternalProcessor = processor;
            return exec;
        }

        /// <summary>
        /// Compile a stylesheet from a given XmlReader.
        /// </summary>
        /// <param name="reader">An XmlReader, which will provide the stylesheet
        /// XML to be pulled. The XmlReader must be positioned on the initial node (e.g. the
        /// document node) of the stylesheet.</param>
        /// <returns>The executable stylesheet.</returns>
        public XsltExecutable Compile(XmlReader reader)
        {
            var provider = new DotNetPullProvider(reader);
            // The pull provider must have a pipeline configuration before the compiler pulls
            // events from it.
            PipelineConfiguration pipe = processor.Implementation.makePipelineConfiguration();
            provider.setPipelineConfiguration(pipe);
            PullSource ss = new PullSource(provider);
            String theBaseUri = reader.BaseURI;
            // Precedence is the reader's own BaseURI, then the BaseUri property, else
            // ArgumentNullException. An empty string counts as absent.
            if (string.IsNullOrEmpty(theBaseUri))
            {
                if (baseUri == null)
                {
                    throw new ArgumentNullException("BaseUri");
                }
                else
                {
                    theBaseUri = baseUri.ToString();
                    // The provider gets the fallback too, so node base URIs agree with the system
                    // id set below.
                    provider.setBaseURI(theBaseUri);
                }
            }

            ss.setSystemId(theBaseUri);

            XsltExecutable exec = new XsltExecutable(jXsltCompiler.compile(ss)) { InternalProcessor = processor };

            return exec;
        }

        /// <summary>
        /// Compile a stylesheet from a node in a tree.
        /// </summary>
        /// <param name="node">The root node of the stylesheet tree. This may be a document node, or it may
        /// be an <c>xsl:stylesheet</c> element or <c>xsl:package</c> element within a document
        /// node.</param>
        /// <returns>XsltExecutable An XsltExecutable object representing the
        /// results of the style compilation. The XsltExecutable object can be used
        /// repeatedly to run multiple transformations using the same style.
        /// XsltExecutable objects are thread-safe.</returns>
        public XsltExecutable Compile(XdmNode node)
        {
            // The existing tree is handed to the compiler as a Source. The BaseUri property plays
            // no part; base URIs come from the node.
            XsltExecutable executable =
                new XsltExecutable(jXsltCompiler.compile((Source)node.Implementation.asActiveSource()))
                    {
                        InternalProcessor = processor
                    };
            return executable;
        }


        /// <summary>
        /// Compiling the associated stylesheet of a document identified by URI is not supported.
        /// </summary>
        /// <param name="uri">Identifies the source document.</param>
        /// <param name="media">The required media type.</param>
        /// <exception cref="ArgumentException">Always thrown.</exception>
        public XsltExecutable CompileAssociatedStylesheet(Uri uri, String media)
        {
            throw new ArgumentException("Invalid type of result from XmlResolver.GetEntity: ");
        }

        /// <summary>
        /// Compile the stylesheet referenced by the first xml-stylesheet processing instruction
        /// among the children of the supplied document node. An href of the form <c>#id</c> identifies
        /// a stylesheet embedded in the same document; any other href is resolved against the base URI
        /// of the processing instruction.
        /// </summary>
        /// <param name="source">The document node of the source document.</param>
        /// <returns>An XsltExecutable representing the compiled stylesheet</returns>
        public XsltExecutable CompileAssociatedStylesheet(XdmNode source)
        {
            // Only a document node is accepted. Null is rejected with ArgumentException, not
            // NullReferenceException.
            if (source == null || source.NodeKind != XdmNodeKind.Document)
            {
                throw new ArgumentException("Source must be a document node");
            }

            // Only children of the document node are scanned, meaning prolog and epilog
            // instructions. Every path through the body returns or throws, so only the first
            // xml-stylesheet instruction is ever used.
            foreach (XdmNode processingInstruction in source.Children(Predicates.AllOf<XdmNode>(new Predicate[]
                     {
                         Predicates.IsProcessingInstruction(), Predicates.HasName("", "xml-stylesheet")
                     })))
            {
                // href is read as a pseudo-attribute from the instruction's text content. Other
                // pseudo-attributes, such as media, are not consulted.
                String href = Saxon.Impl.Helpers.ProcInstParser.getPseudoAttribute(processingInstruction.StringValue, "href");
                if (href == null)
                {
                    throw new SaxonApiException("xml-stylesheet processing instruction has no @href attribute");
                }

                // The last '#' decides the case. At 0 ("#s1") it is a same-document fragment;
                // beyond 0 ("a.xsl#s1") it is rejected; -1 ("a.xsl") is an ordinary URI.
                int hashPosition = href.LastIndexOf('#');
                if (hashPosition == 0)
                {
                    if (href.Length == 1)
                    {
                        throw new SaxonApiException("Relative URI of '#' is invalid");
                    }

                    String id = href.Substring(1);
                    // The lookup first tries the tree's ID index, which only finds attributes the
                    // tree knows to be IDs.
                    NodeInfo idTarget = ((NodeInfo)source.value).getTreeInfo().selectID(id, true);
                    XdmNode stylesheetElement = null;
                    if (idTarget == null)
                    {
                        // Fallback: scan every descendant for xsl:stylesheet or xsl:transform with
                        // a no-namespace id attribute equal to the fragment. The loop does not
                        // stop, so the last match in document order wins.
                        QName idName = new QName("", "id");
                        IEnumerator descendants = source.EnumerateAxis(XdmAxis.Descendant);
                        while (descendants.MoveNext())
                        {
                            XdmNode candidate = (XdmNode)descendants.Current;
                            if (candidate.NodeKind == XdmNodeKind.Element && candidate.NodeName.Uri == NamespaceConstant.XSLT)
                            {
                                if ((candidate.NodeName.LocalName == "stylesheet" || candidate.NodeName.LocalName == "transform")
                                    && candidate.GetAttributeValue(idName) == id)
                                {
                                    stylesheetElement = candidate;
                                }
                            }
                        }
                    }
                    else
                    {
                        stylesheetElement = (XdmNode)XdmValue.Wrap(idTarget);
                    }

                    if (stylesheetElement == null)
                    {
                        throw new SaxonApiException("No element with id='" + id + "' found");
                    }

                    return Compile(stylesheetElement);
                }

                if (hashPosition > 0)
                {
                    throw new NotImplementedException("href cannot identify an embedded stylesheet in a different document");
                }

                // The href is resolved against the instruction's own base URI. It then goes
                // through Compile(Uri), so StylesheetModuleResolver applies.
                return Compile(new Uri(processingInstruction.BaseUri, href));
            }

            throw new SaxonApiException("xml-stylesheet processing instruction not found");
        }
    }
}
