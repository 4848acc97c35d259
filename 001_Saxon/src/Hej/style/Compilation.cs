namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.linked;
    using Saxon.Hej.value;

    /// <summary>
    /// One compilation of a stylesheet package: reads the modules into linked trees of style
    /// elements (applying use-when, static variables and whitespace stripping as they are read),
    /// then preprocesses, validates and compiles them into a StylesheetPackage. Static errors
    /// are reported to the compiler's error reporter; the first one is thrown at the end.
    /// </summary>
    public class Compilation
    {
        private readonly Configuration config;
        private readonly CompilerInfo compilerInfo;
        private readonly StylesheetPackage packageData;
        private PrincipalStylesheetModule principalModule;
        private int errorCount;
        private XPathException firstError;
        private readonly Dictionary<StructuredQName, GroundedValue> staticVariables = new Dictionary<StructuredQName, GroundedValue>();
        private readonly Stack<string> moduleStack = new Stack<string>();

        public Compilation(Configuration config, CompilerInfo info)
        {
            this.config = config;
            compilerInfo = info;
            packageData = config.makeStylesheetPackage();
            packageData.setHostLanguage(Saxon.Api.HostLanguage.XSLT, info.getXsltVersion());
            packageData.setRuleManager(new RuleManager(packageData, info));
            packageData.setJustInTimeCompilation(info.isJustInTimeCompilation());
            packageData.setSchemaAware(info.isSchemaAware());
        }

        /// <summary>Compile a stylesheet that is a package of its own (using no others) into an executable.</summary>
        public static PreparedStylesheet compileSingletonPackage(Configuration config, CompilerInfo compilerInfo, Source source)
        {
            Compilation compilation = new Compilation(config, compilerInfo);
            compilation.compilePackage(source);
            PreparedStylesheet pss = new PreparedStylesheet(compilation);
            compilation.getPackageData().updatePreparedStylesheet(pss);
            return pss;
        }

        public Configuration getConfiguration() => config;

        public CompilerInfo getCompilerInfo() => compilerInfo;

        /// <summary>Note that parts of the package declared streamable are to be run without streaming.</summary>
        public void setFallbackToNonStreaming(bool fallback)
        {
            if (fallback)
            {
                packageData.setFallbackToNonStreaming();
            }
        }

        public StylesheetPackage getPackageData() => packageData;

        public PrincipalStylesheetModule getPrincipalStylesheetModule() => principalModule;

        /// <summary>Compile the package whose principal module the source holds; throws the first static error if there were any.</summary>
        public PrincipalStylesheetModule compilePackage(Source source)
        {
            XSLModuleRoot root = loadStylesheetModule(source, null);
            if (root != null)
            {
                XSLPackage pack = root as XSLPackage;
                if (pack == null)
                {
                    root.compileError("The principal module must be an xsl:stylesheet, xsl:transform or xsl:package", "XTSE0010");
                }
                else
                {
                    principalModule = makeStyleNodeFactory().newPrincipalModule(pack);
                    pack.processAttributes();
                    packageData.setImplicitPackage(pack.getLocalPart() != "package");
                    if (pack.getLocalPart() == "package")
                    {
                        packageData.setDeclaredModes(pack.getAttributeValue(NamespaceUri.NULL, "declared-modes")?.Trim() is null or "yes" or "true" or "1");
                        packageData.setPackageName(pack.getAttributeValue(NamespaceUri.NULL, "name"));
                        packageData.setPackageVersion(new trans.packages.PackageVersion(pack.getAttributeValue(NamespaceUri.NULL, "package-version") ?? "1"));
                    }
                    packageData.setDefaultMode(pack.getDefaultMode().Equals(Mode.UNNAMED_MODE_NAME) ? null : pack.getDefaultMode());
                    principalModule.preprocess();
                    if (errorCount == 0)
                    {
                        principalModule.compile(this);
                    }
                }
            }
            if (firstError != null)
            {
                throw firstError;
            }
            return principalModule;
        }

        public virtual StyleNodeFactory makeStyleNodeFactory() => config.makeStyleNodeFactory(this);

        /// <summary>The optimizer for this compilation: the configuration's, with the compiler's optimizer options.</summary>
        public virtual expr.parser.Optimizer obtainOptimizer() => config.obtainOptimizer(compilerInfo.getOptimizerOptions());

        /// <summary>
        /// Read a stylesheet module into a tree of style elements and preprocess it. Returns its
        /// root (an xsl:stylesheet, a simplified stylesheet turned into one), or null after
        /// reporting an error. The element is the xsl:include or xsl:import asking for it, if any.
        /// </summary>
        public XSLModuleRoot loadStylesheetModule(Source source, StyleElement incorporatingElement)
        {
            string systemId = source.getSystemId();
            if (systemId != null && moduleStack.Contains(systemId))
            {
                incorporatingElement.compileError("A stylesheet module cannot include or import itself", incorporatingElement is XSLInclude ? "XTSE0180" : "XTSE0210");
                return null;
            }
            LinkedTreeBuilder builder = new LinkedTreeBuilder(config.makePipelineConfiguration(), Durability.LASTING);
            builder.setNodeFactory(makeStyleNodeFactory());
            builder.setLineNumbering(true);
            try
            {
                Sender.send(source, builder, new ParseOptions());
            }
            catch (XPathException e)
            {
                XPathException err = new XPathException("Failed to read stylesheet module " + systemId + ": " + e.Message, "XTSE0165", incorporatingElement?.allocateLocation());
                if (incorporatingElement == null)
                {
                    reportError(err);
                }
                else
                {
                    incorporatingElement.compileError(err);
                }
                return null;
            }
            NodeInfo built = builder.getCurrentRoot();
            if (systemId != null)
            {
                moduleStack.Push(systemId);
            }
            try
            {
                ElementImpl top = built as ElementImpl ?? ((DocumentImpl)built).getDocumentElement();
                if (top is LiteralResultElement lre)
                {
                    top = lre.makeStylesheet(this);
                }
                if (!(top is XSLModuleRoot root))
                {
                    reportError(new XPathException("The stylesheet module does not start with xsl:stylesheet, xsl:transform or xsl:package", "XTSE0150",
                        top == null ? null : new expr.parser.Loc(top.getSystemId(), top.getLineNumber(), top.getColumnNumber())));
                    return null;
                }
                preprocess(root, false);
                return root;
            }
            finally
            {
                if (systemId != null)
                {
                    moduleStack.Pop();
                }
            }
        }

        /// <summary>
        /// Preprocess the children of a node in document order: drop comments, processing
        /// instructions and whitespace-only text (except in xsl:text or under xml:space="preserve"),
        /// and elements whose use-when is false; read included and imported modules; and work out
        /// the values of static variables, visible to the use-when expressions that follow.
        /// </summary>
        private void preprocess(NodeImpl parent, bool preserveSpace)
        {
            foreach (NodeImpl kid in parent.children().Cast<NodeImpl>().ToList())
            {
                int kind = kid.getNodeKind();
                if (kind == type.Type.COMMENT || kind == type.Type.PROCESSING_INSTRUCTION
                    || kind == type.Type.TEXT && !preserveSpace && !(parent is XSLText) && Whitespace.isAllWhite(kid.getUnicodeStringValue()))
                {
                    kid.delete();
                    continue;
                }
                if (!(kid is StyleElement se))
                {
                    continue;
                }
                try
                {
                    if (se.isInXsltNamespace())
                    {
                        foreach (AttributeInfo att in new List<AttributeInfo>(se.attributes()))
                        {
                            string local = att.getNodeName().getLocalPart();
                            if (att.getNodeName().hasURI(NamespaceUri.NULL) && local.Length > 1 && local[0] == '_')
                            {
                                se.addAttribute(new NoNamespaceName(local.Substring(1)), type.BuiltInAtomicType.UNTYPED_ATOMIC,
                                    new UseWhenStaticContext(this, se).evaluateAvt(att.getValue()), 0, false);
                            }
                        }
                    }
                    string useWhen = se.getAttributeValue(se.isInXsltNamespace() ? NamespaceUri.NULL : NamespaceUri.XSLT, "use-when");
                    if (useWhen != null && !ExpressionTool.effectiveBooleanValue(new UseWhenStaticContext(this, se).evaluate(useWhen).iterate()))
                    {
                        kid.delete();
                        continue;
                    }
                    if (se is XSLGeneralIncorporate inc && parent is XSLModuleRoot)
                    {
                        inc.loadIncludedStylesheet(this);
                    }
                    string space = se.getAttributeValue(NamespaceUri.XML, "space");
                    preprocess(se, space == null ? preserveSpace : Whitespace.trim(space) == "preserve");
                    if (se is XSLGeneralVariable v && parent is XSLModuleRoot && se.getAttributeValue(NamespaceUri.NULL, "static") is string st
                        && Whitespace.trim(st) is "yes" or "true" or "1")
                    {
                        processStaticVariable(v);
                    }
                }
                catch (XPathException e)
                {
                    se.compileError(e);
                }
            }
        }

        /// <summary>Work out the value of a static variable or parameter (a parameter's may be supplied in the compiler options).</summary>
        private void processStaticVariable(XSLGeneralVariable v)
        {
            v.readName();
            StructuredQName name = v.getVariableQName();
            GroundedValue value = v is XSLGlobalParam ? compilerInfo.getParameter(name) : null;
            string code = value == null ? "XTTE0570" : "XTTE0590";
            if (value == null)
            {
                string select = v.getAttributeValue(NamespaceUri.NULL, "select");
                if (select == null && v.getAttributeValue(NamespaceUri.NULL, "required") is string req && Whitespace.trim(req) == "yes")
                {
                    v.compileError("No value supplied for required static parameter $" + name.getDisplayName(), "XTDE0050");
                    return;
                }
                value = select == null ? (v.getAttributeValue(NamespaceUri.NULL, "as") == null ? (GroundedValue)StringValue.EMPTY_STRING : EmptySequence.INSTANCE)
                    : new UseWhenStaticContext(this, v).evaluate(select);
            }
            if (v.getAttributeValue(NamespaceUri.NULL, "as") is string asType)
            {
                value = type.coercion.CoercionRules.forVersion(config, compilerInfo.getXsltVersion() >= 40 ? 40 : 31).coerce(value, v.makeSequenceType(asType),
                    SequenceType.ANY_SEQUENCE, config, () => new expr.parser.RoleDiagnostic(expr.parser.RoleDiagnostic.VARIABLE, name.getDisplayName(), 0, code),
                    v.allocateLocation()).materialize();
            }
            v.getSourceBinding().setConstantValue(value);
            declareStaticVariable(name, value);
        }

        /// <summary>The Source for a stylesheet module named by href, resolved against the base URI, through the compiler's and the configuration's resolvers.</summary>
        public Source resolveModule(string href, string baseUri)
        {
            JJ_ResourceRequest request = new JJ_ResourceRequest
            {
                uri = Saxon.Callbacks.DirectResourceResolver.makeAbsolute(href, baseUri)?.ToString() ?? href,
                baseUri = baseUri,
                relativeUri = href,
                nature = "http://www.w3.org/1999/XSL/Transform",
                purpose = "http://www.rddl.org/purposes#module"
            };
            return request.resolve(compilerInfo.getResourceResolver(), config.getResourceResolver()) ?? new StreamSource(request.uri);
        }

        // ---- static variables ----

        public void declareStaticVariable(StructuredQName name, GroundedValue value)
        {
            staticVariables[name] = value;
        }

        /// <summary>The value of a static variable or parameter declared so far, or null.</summary>
        public GroundedValue getStaticVariable(StructuredQName name) => staticVariables.TryGetValue(name, out GroundedValue v) ? v : null;

        // ---- errors ----

        /// <summary>Report a static error; the first is kept, to be thrown when the compilation ends.</summary>
        public void reportError(XPathException err)
        {
            if (err.hasBeenReported())
            {
                return;
            }
            errorCount++;
            firstError ??= err;
            err.setHasBeenReported(true);
            compilerInfo.getErrorReporter().report(new XmlProcessingException(err));
        }

        public void reportWarning(s9api.XmlProcessingError warning)
        {
            compilerInfo.getErrorReporter().report(warning);
        }

        public int getErrorCount() => errorCount;
    }
}
