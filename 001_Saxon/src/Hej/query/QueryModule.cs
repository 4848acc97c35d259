namespace Saxon.Hej.query
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// The static context of one module of a query, main or library: the settings of its prolog, its statically
    /// known namespaces (with those of the direct element constructor being parsed), its global variables, and
    /// the function library shared by all modules of the query.
    /// </summary>
    public class QueryModule : StaticContext, NamespaceResolver
    {
        private readonly Configuration config;
        private readonly StaticQueryContext userQueryContext;
        private readonly QueryModule topModule;
        private bool mainModule = true;
        private NamespaceUri moduleNamespace;
        private string baseURI;
        private string locationURI;
        private Executable executable;
        private readonly PackageData packageData;
        private NamespaceMap namespaces;
        private readonly HashSet<string> prologPrefixes = new HashSet<string>();
        private NamespaceMap localNamespaces = NamespaceMap.emptyMap();
        private NamespaceUri defaultElementNamespace;
        private NamespaceUri defaultFunctionNamespace = NamespaceUri.FN;
        private string defaultCollationName = NamespaceConstant.CODEPOINT_COLLATION_URI;
        private int constructionMode = Validation.PRESERVE;
        private bool preserveNamespaces = true;
        private bool inheritNamespaces = true;
        private bool preserveBoundarySpace;
        private bool emptyLeast = true;
        private int revalidationMode = Validation.SKIP;
        private int languageVersion;
        private ItemType requiredContextItemType;
        private readonly XQueryFunctionLibrary globalFunctionLibrary;
        private FunctionLibraryList functionLibraryList;
        private readonly HashSet<NamespaceUri> importedModuleNamespaces = new HashSet<NamespaceUri>();
        private readonly Dictionary<StructuredQName, GlobalVariable> variables = new Dictionary<StructuredQName, GlobalVariable>();
        private readonly List<GlobalVariable> variableList = new List<GlobalVariable>();
        private readonly List<GlobalVariableReference> unboundVariableReferences = new List<GlobalVariableReference>();

        /// <summary>The main module of a query compiled with the given static query context.</summary>
        public QueryModule(StaticQueryContext sqc)
        {
            config = sqc.getConfiguration();
            userQueryContext = sqc;
            topModule = this;
            executable = sqc.makeExecutable();
            packageData = new PackageData(config);
            packageData.setHostLanguage(Api.HostLanguage.XQUERY, 31);
            packageData.setSchemaAware(sqc.isSchemaAware());
            globalFunctionLibrary = new XQueryFunctionLibrary(config);
            init(sqc);
        }

        /// <summary>A library module imported (directly or not) by the given module.</summary>
        public QueryModule(Configuration config, QueryModule importer)
        {
            this.config = config;
            userQueryContext = importer.userQueryContext;
            topModule = importer.topModule;
            mainModule = false;
            executable = importer.executable;
            packageData = importer.packageData;
            globalFunctionLibrary = topModule.globalFunctionLibrary;
            init(userQueryContext);
        }

        private void init(StaticQueryContext sqc)
        {
            baseURI = sqc.getBaseURI();
            namespaces = NamespaceMap.emptyMap()
                .put("xs", NamespaceUri.SCHEMA)
                .put("xsi", NamespaceUri.SCHEMA_INSTANCE)
                .put("fn", NamespaceUri.FN)
                .put("local", NamespaceUri.of("http://www.w3.org/2005/xquery-local-functions"))
                .put("math", NamespaceUri.of(NamespaceConstant.MATH))
                .put("map", NamespaceUri.of(NamespaceConstant.MAP_FUNCTIONS))
                .put("array", NamespaceUri.of(NamespaceConstant.ARRAY_FUNCTIONS))
                .put("err", NamespaceUri.of(NamespaceConstant.ERR));
            foreach (NamespaceBinding b in sqc.getUserDeclaredNamespaces())
            {
                if (b.getPrefix().Length > 0)
                {
                    namespaces = namespaces.put(b.getPrefix(), b.getNamespaceUri());
                }
            }
            defaultElementNamespace = sqc.getUserDeclaredNamespaces().getURIForPrefix("", true);
            defaultFunctionNamespace = NamespaceUri.of(config.getConfigurationProperty(Feature<string>.XQUERY_DEFAULT_FUNCTION_NAMESPACE) ?? NamespaceConstant.FN);
            defaultCollationName = config.getConfigurationProperty(Feature<string>.DEFAULT_COLLATION) ?? NamespaceConstant.CODEPOINT_COLLATION_URI;
            constructionMode = config.getConfigurationProperty(Feature<string>.XQUERY_CONSTRUCTION_MODE) == "strip" ? Validation.STRIP : Validation.PRESERVE;
            inheritNamespaces = config.getBooleanProperty(Feature<bool>.XQUERY_INHERIT_NAMESPACES);
            preserveBoundarySpace = config.getBooleanProperty(Feature<bool>.XQUERY_PRESERVE_BOUNDARY_SPACE);
            emptyLeast = config.getBooleanProperty(Feature<bool>.XQUERY_EMPTY_LEAST);
            requiredContextItemType = sqc.getRequiredContextItemType();
            setLanguageVersion(sqc.getLanguageVersion());
        }

        public Configuration getConfiguration() => config;

        public PackageData getPackageData() => packageData;

        /// <summary>The schema imported by the query, or null if none is.</summary>
        public Schema getImportedSchema() => packageData.getImportedSchema("");

        /// <summary>The static query context the query is being compiled with.</summary>
        public StaticQueryContext getUserQueryContext() => userQueryContext;

        /// <summary>The main module of the query.</summary>
        public QueryModule getTopLevelModule() => topModule;

        public bool isMainModule() => mainModule;

        public void setIsMainModule(bool main)
        {
            mainModule = main;
        }

        /// <summary>The target namespace of a library module; null for a main module.</summary>
        public NamespaceUri getModuleNamespace() => moduleNamespace;

        public void setModuleNamespace(NamespaceUri uri)
        {
            moduleNamespace = uri;
        }

        public Executable getExecutable() => executable;

        public void setExecutable(Executable executable)
        {
            this.executable = executable;
        }

        public CodeInjector getCodeInjector() => userQueryContext.getCodeInjector();

        public bool isUpdating() => userQueryContext.isUpdating();

        public string getStaticBaseURI() => baseURI;

        public void setBaseURI(string uri)
        {
            baseURI = uri;
        }

        /// <summary>The URI the module was read from, used as the system ID of its locations.</summary>
        public void setLocationURI(string uri)
        {
            locationURI = uri;
        }

        public Location getContainingLocation() => new Loc(locationURI ?? baseURI, -1, -1);

        public void issueWarning(string message, string errorCode, Location locator)
        {
            XmlProcessingIncident warning = new XmlProcessingIncident(message, errorCode, locator);
            warning.setWarning(true);
            (userQueryContext.getErrorReporter() ?? config.makeErrorReporter()).report(warning);
        }

        // ---- language level, defaults and settings of the prolog ----

        public int getXPathVersion() => languageVersion;

        /// <summary>Set the language level (31 for XQuery 3.1, 40 for 4.0), which decides the function library too.</summary>
        public void setLanguageVersion(int version)
        {
            languageVersion = version;
            functionLibraryList = config.makeStandardFunctionLibrary(version);
            if (isUpdating())
            {
                functionLibraryList.addFunctionLibrary(config.getXQueryUpdateFunctionSet(version));
            }
            FunctionLibrary extensions = userQueryContext.getExtensionFunctionLibrary();
            if (extensions != null)
            {
                functionLibraryList.addFunctionLibrary(extensions);
            }
            functionLibraryList.addFunctionLibrary(globalFunctionLibrary);
        }

        public bool isInBackwardsCompatibleMode() => false;

        public RetainedStaticContext makeRetainedStaticContext() => new RetainedStaticContext(this);

        public string getDefaultCollationName() => defaultCollationName;

        public void setDefaultCollationName(string uri)
        {
            defaultCollationName = uri;
        }

        /// <summary>The default namespace for element and type names: that of the element constructor being parsed, if it declares one.</summary>
        public NamespaceUri getDefaultElementNamespace() => localNamespaces.getNamespaceUri("") ?? defaultElementNamespace;

        public void setDefaultElementNamespace(NamespaceUri uri)
        {
            defaultElementNamespace = uri;
        }

        public NamespaceUri getDefaultFunctionNamespace() => defaultFunctionNamespace;

        public void setDefaultFunctionNamespace(NamespaceUri uri)
        {
            defaultFunctionNamespace = uri;
        }

        /// <summary>Validation.PRESERVE or STRIP: whether constructed elements keep the types of the nodes copied into them.</summary>
        public int getConstructionMode() => constructionMode;

        public void setConstructionMode(int mode)
        {
            constructionMode = mode;
        }

        public bool isPreserveNamespaces() => preserveNamespaces;

        public void setPreserveNamespaces(bool preserve)
        {
            preserveNamespaces = preserve;
        }

        public bool isInheritNamespaces() => inheritNamespaces;

        public void setInheritNamespaces(bool inherit)
        {
            inheritNamespaces = inherit;
        }

        public bool isPreserveBoundarySpace() => preserveBoundarySpace;

        public void setPreserveBoundarySpace(bool preserve)
        {
            preserveBoundarySpace = preserve;
        }

        /// <summary>True if empty sort keys sort first in order by clauses that do not say.</summary>
        public bool isEmptyLeast() => emptyLeast;

        public void setEmptyLeast(bool least)
        {
            emptyLeast = least;
        }

        /// <summary>The revalidation mode of updates (XQuery Update): a Validation code.</summary>
        public int getRevalidationMode() => revalidationMode;

        public void setRevalidationMode(int mode)
        {
            revalidationMode = mode;
        }

        /// <summary>The type the context item must have (declare context item).</summary>
        public ItemType getRequiredContextItemType() => requiredContextItemType;

        public void setRequiredContextItemType(ItemType type)
        {
            requiredContextItemType = type;
        }

        // ---- namespaces ----

        public NamespaceResolver getNamespaceResolver() => this;

        /// <summary>Bind a prefix by a namespace declaration in the prolog (an empty URI unbinds it); false if the prolog has bound it already.</summary>
        public bool declarePrologNamespace(string prefix, NamespaceUri uri)
        {
            if (!prologPrefixes.Add(prefix))
            {
                return false;
            }
            namespaces = namespaces.bind(prefix, uri);
            return true;
        }

        /// <summary>The namespaces declared by the direct element constructors being parsed.</summary>
        public NamespaceMap getLocalNamespaces() => localNamespaces;

        public void setLocalNamespaces(NamespaceMap map)
        {
            localNamespaces = map;
        }

        public NamespaceUri getURIForPrefix(string prefix, bool useDefault)
        {
            if (prefix.Length == 0)
            {
                return useDefault ? getDefaultElementNamespace() : NamespaceUri.NULL;
            }
            return localNamespaces.getNamespaceUri(prefix) ?? namespaces.getNamespaceUri(prefix);
        }

        public IEnumerator<string> iteratePrefixes()
        {
            HashSet<string> prefixes = new HashSet<string>();
            foreach (NamespaceMap map in new[] { namespaces, localNamespaces })
            {
                IEnumerator<string> it = map.iteratePrefixes();
                while (it.MoveNext())
                {
                    prefixes.Add(it.Current);
                }
            }
            if (!getDefaultElementNamespace().isEmpty())
            {
                prefixes.Add("");
            }
            return prefixes.GetEnumerator();
        }

        // ---- functions ----

        public FunctionLibrary getFunctionLibrary() => functionLibraryList;

        /// <summary>The functions declared in the modules of the query.</summary>
        public XQueryFunctionLibrary getGlobalFunctionLibrary() => globalFunctionLibrary;

        /// <summary>Note that the module imports the library modules of a namespace; false if it does already.</summary>
        public bool addImportedNamespace(NamespaceUri uri) => importedModuleNamespaces.Add(uri);

        public bool importsNamespace(NamespaceUri uri) => importedModuleNamespaces.Contains(uri);

        /// <summary>Check that every function called before its declaration has been declared (XPST0017).</summary>
        public void bindUnboundFunctionCalls()
        {
            globalFunctionLibrary.bindUnboundFunctionCalls();
        }

        // ---- global variables ----

        /// <summary>Declare a global variable of the module; an external one is a parameter of the query. XQST0049 if the name is declared already.</summary>
        public void declareVariable(GlobalVariable variable)
        {
            StructuredQName name = variable.getVariableQName();
            if (variables.ContainsKey(name) || findImportedVariable(name) != null)
            {
                throw new XPathException("Duplicate declaration of variable $" + name.getDisplayName(), "XQST0049", variable).asStaticError();
            }
            variables[name] = variable;
            variableList.Add(variable);
            packageData.addGlobalVariable(variable);
            if (variable is GlobalParam param)
            {
                executable.registerGlobalParameter(param);
            }
        }

        /// <summary>The global variables declared in this module.</summary>
        public IEnumerable<GlobalVariable> getModuleVariables() => variableList;

        /// <summary>A public variable of a library module whose namespace this module imports, or null.</summary>
        private GlobalVariable findImportedVariable(StructuredQName name)
        {
            if (!importsNamespace(name.getNamespaceUri()))
            {
                return null;
            }
            foreach (QueryModule m in executable.getQueryLibraryModules(name.getNamespaceUri()))
            {
                if (m.variables.TryGetValue(name, out GlobalVariable v) && !v.isPrivate())
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// A reference to a global variable: one declared in this module or an imported one, or, for a name a later
        /// declaration of this module may bind, a reference bound when the module has been read.
        /// </summary>
        public Expression bindVariable(StructuredQName name)
        {
            GlobalVariable v = variables.TryGetValue(name, out GlobalVariable own) ? own : findImportedVariable(name);
            if (v != null)
            {
                return new GlobalVariableReference(v);
            }
            if (mainModule ? importsNamespace(name.getNamespaceUri()) : !name.hasURI(moduleNamespace))
            {
                throw new XPathException("Variable $" + name.getDisplayName() + " has not been declared", "XPST0008").asStaticError();
            }
            GlobalVariableReference reference = new GlobalVariableReference(name);
            unboundVariableReferences.Add(reference);
            return reference;
        }

        /// <summary>Bind the references made before the declarations they refer to; XPST0008 for a variable never declared.</summary>
        public void bindUnboundVariables()
        {
            foreach (GlobalVariableReference reference in unboundVariableReferences)
            {
                StructuredQName name = reference.getVariableName();
                GlobalVariable v = variables.TryGetValue(name, out GlobalVariable own) ? own : findImportedVariable(name);
                if (v == null)
                {
                    throw new XPathException("Variable $" + name.getDisplayName() + " has not been declared", "XPST0008", reference.getLocation()).asStaticError();
                }
                reference.fixup(v);
            }
            unboundVariableReferences.Clear();
        }

        /// <summary>Type-check and optimize the initializing expressions of the module's global variables, with the global context item as focus.</summary>
        public void typeCheckGlobalVariables()
        {
            ExpressionVisitor visitor = ExpressionVisitor.make(this);
            ContextItemStaticInfo cit = config.makeContextItemStaticInfo(topModule.getRequiredContextItemType(), Optionality.OPTIONAL);
            foreach (GlobalVariable v in variableList)
            {
                if (v.getBody() == null)
                {
                    continue;
                }
                v.getBody().checkForUpdatingSubexpressions();
                if (v.getBody().isUpdatingExpression())
                {
                    throw new XPathException("The value of a variable must not be an updating expression", "XUST0001", v.getBody().getLocation());
                }
                Expression exp = v.getBody().simplify().typeCheck(visitor, cit);
                exp = new TypeChecker().staticTypeCheck(exp, v.getRequiredType(),
                    () => new RoleDiagnostic(RoleDiagnostic.VARIABLE, v.getVariableQName().getDisplayName(), 0), visitor);
                exp = exp.optimize(visitor, cit);
                SlotManager map = new SlotManager(0);
                ExpressionTool.allocateSlots(exp, 0, map);
                v.setBody(exp);
                v.setStackFrameMap(map);
            }
        }
    }
}
