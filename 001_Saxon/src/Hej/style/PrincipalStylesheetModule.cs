namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// The principal module of a stylesheet package, standing for the whole package: the
    /// top-level declarations of all its modules in order, the indexes of the named ones
    /// (global variables, named templates, functions), and the steps that compile them into the
    /// package: preprocess (splice and index), validate, compile.
    /// </summary>
    public class PrincipalStylesheetModule : StylesheetModule, GlobalVariableManager
    {
        protected readonly List<ComponentDeclaration> topLevel = new List<ComponentDeclaration>();
        private readonly Dictionary<StructuredQName, ComponentDeclaration> globalVariableIndex = new Dictionary<StructuredQName, ComponentDeclaration>();
        private readonly Dictionary<StructuredQName, ComponentDeclaration> templateIndex = new Dictionary<StructuredQName, ComponentDeclaration>();
        private readonly Dictionary<SymbolicName.F, ComponentDeclaration> functionIndex = new Dictionary<SymbolicName.F, ComponentDeclaration>();
        private readonly Dictionary<StructuredQName, (AttributeSet, List<ComponentDeclaration>)> attributeSets = new Dictionary<StructuredQName, (AttributeSet, List<ComponentDeclaration>)>();
        private readonly Dictionary<StructuredQName, XSLCharacterMap> characterMaps = new Dictionary<StructuredQName, XSLCharacterMap>();
        private readonly Dictionary<NamespaceUri, (string prefix, NamespaceUri uri, int precedence)> namespaceAliases = new Dictionary<NamespaceUri, (string, NamespaceUri, int)>();
        private FunctionLibraryList functionLibrary;
        private ExecutableFunctionLibrary queryFunctions;
        private readonly List<(StylesheetPackage package, List<XSLAccept> accepts)> usedPackages = new List<(StylesheetPackage, List<XSLAccept>)>();
        private readonly List<XSLAccept> exposes = new List<XSLAccept>();

        public PrincipalStylesheetModule(XSLPackage node) : base(node)
        {
        }

        public XSLPackage getRootElement() => (XSLPackage)sourceElement;

        public Compilation getCompilation() => sourceElement.getCompilation();

        public Configuration getConfiguration() => getCompilation().getConfiguration();

        public StylesheetPackage getStylesheetPackage() => getCompilation().getPackageData();

        public RuleManager getRuleManager() => getStylesheetPackage().getRuleManager();

        /// <summary>The functions that calls in the stylesheet bind to: the XPath and XSLT functions, constructor functions, and the stylesheet's own.</summary>
        public FunctionLibraryList getFunctionLibrary()
        {
            if (functionLibrary == null)
            {
                Configuration config = getConfiguration();
                int version = getCompilation().getCompilerInfo().getXsltVersion();
                functionLibrary = config.makeStandardFunctionLibrary(version >= 40 ? 40 : 31);
                functionLibrary.addFunctionLibrary(config.getXSLTFunctionSet(version));
                functionLibrary.addFunctionLibrary(new StylesheetFunctionLibrary(this));
            }
            return functionLibrary;
        }

        public void compileError(XPathException error)
        {
            error.setIsStaticError(true);
            getCompilation().reportError(error);
        }

        /// <summary>Gather the declarations of all the modules, prepare the top-level elements' names, and index them.</summary>
        public void preprocess()
        {
            int next = 0;
            spliceIncludes(topLevel, ref next);
            importSchemata();
            foreach (ComponentDeclaration decl in topLevel)
            {
                try
                {
                    decl.getSourceElement().index(decl, this);
                }
                catch (XPathException e)
                {
                    decl.getSourceElement().compileError(e);
                }
            }
        }

        /// <summary>Bring in the schema components of xsl:import-schema declarations: only a schema-aware processor can; the licence check says why this one cannot.</summary>
        protected internal virtual void importSchemata()
        {
            foreach (ComponentDeclaration decl in topLevel)
            {
                if (decl.getSourceElement() is XSLImportSchema e)
                {
                    string message = "xsl:import-schema requires a schema-aware processor";
                    try
                    {
                        getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.SCHEMA_VALIDATION, "xsl:import-schema", getStylesheetPackage().getLocalLicenseId());
                    }
                    catch (LicenseException err)
                    {
                        message = err.Message;
                    }
                    e.compileError(message, "XTSE1650");
                }
            }
        }

        /// <summary>Validate every declaration and what it contains, then compile each into the package.</summary>
        public void compile(Compilation compilation)
        {
            foreach (ComponentDeclaration decl in topLevel)
            {
                decl.getSourceElement().validateSubtree(decl, false);
            }
            if (compilation.getErrorCount() > 0)
            {
                return;
            }
            foreach (ComponentDeclaration decl in topLevel)
            {
                try
                {
                    decl.getSourceElement().compileDeclaration(compilation, decl);
                }
                catch (XPathException e)
                {
                    decl.getSourceElement().compileError(e);
                }
            }
            completeAttributeSets();
            try
            {
                getStylesheetPackage().getDecimalFormatManager().checkConsistency();
            }
            catch (XPathException e)
            {
                compileError(e);
            }
            // A public or final mode of a used package that this package applies or has template rules for (xsl:override) takes the
            // used mode's rules below its own; a final mode cannot have rules of its own (XTSE3060).
            foreach ((StylesheetPackage used, _) in usedPackages)
            {
                foreach (Mode m in used.getRuleManager().getAllNamedModes())
                {
                    Visibility v = m.getDeclaringComponent().getVisibility();
                    if ((v == Visibility.PUBLIC || v == Visibility.FINAL) && getRuleManager().obtainMode(m.getModeName(), false)?.getActor() is SimpleMode own)
                    {
                        if (v == Visibility.FINAL)
                        {
                            own.processRules(r => compileError(new XPathException("The mode " + m.getModeName().getDisplayName() + " of the used package is final and cannot be overridden", "XTSE3060", r.getAction() as s9api.Location)));
                        }
                        int shift = 0;
                        m.processRules(r => shift = System.Math.Max(shift, r.getPrecedence() + 1));
                        m.processRules(r => own.addRule(r.getPattern(), r.getAction(), r.getPrecedence() - shift, r.getMinImportPrecedence() - shift, r.getPriority(), r.getSequence(), r.getPartNumber()));
                        own.setBuiltInRuleSet(m.getBuiltInRuleSet());
                        getStylesheetPackage().addOverriddenComponent(m.getDeclaringComponent());
                    }
                }
            }
            getRuleManager().completeModes();
            // With every global variable compiled, the optimizer may index those that node-set patterns select.
            expr.parser.Optimizer opt = compilation.obtainOptimizer();
            foreach (Mode m in getRuleManager().getAllNamedModes().Append(getRuleManager().getUnnamedMode()))
            {
                m.processRules(r => ExpressionTool.processExpressionTree(r.getPattern(), null, (e, o) => { if (e is pattern.NodeSetPattern p) opt.optimizeNodeSetPattern(p); return false; }));
            }
            StylesheetPackage pack = getStylesheetPackage();
            pack.setFunctionLibrary(getFunctionLibrary());
            // In a package that others may use, the references from its components and template rules go through
            // bindings, which the copies made in a using package re-target to its overrides.
            if (!pack.isImplicitPackage())
            {
                pack.allocateBindingSlots();
            }
            foreach ((StylesheetPackage used, _) in usedPackages)
            {
                pack.copyUsedComponents(used);
            }
        }

        // ---- global variables ----

        /// <summary>Index a global variable or parameter: of two with the same name, the one of higher precedence wins; equal precedence is XTSE0630.</summary>
        public void indexVariableDeclaration(ComponentDeclaration decl)
        {
            StructuredQName name = ((XSLGeneralVariable)decl.getSourceElement()).getVariableQName();
            index(globalVariableIndex, name, decl, "Duplicate global variable/parameter declaration " + name.getDisplayName(), "XTSE0630");
        }

        /// <summary>Index a declaration under the key: of two, the one of higher precedence wins; equal precedence is the error given.</summary>
        private static void index<K>(Dictionary<K, ComponentDeclaration> index, K key, ComponentDeclaration decl, string message, string errorCode)
        {
            if (index.TryGetValue(key, out ComponentDeclaration other))
            {
                if (other.getPrecedence() == decl.getPrecedence())
                {
                    decl.getSourceElement().compileError(message, errorCode);
                }
                if (other.getPrecedence() > decl.getPrecedence())
                {
                    return;
                }
            }
            index[key] = decl;
        }

        /// <summary>The declaration of the global variable or parameter with this name, or null.</summary>
        public SourceBinding getGlobalVariableBinding(StructuredQName name) =>
            globalVariableIndex.TryGetValue(name, out ComponentDeclaration decl) ? ((XSLGeneralVariable)decl.getSourceElement()).getSourceBinding() : null;

        /// <summary>Add a compiled global variable to the package.</summary>
        public virtual void addGlobalVariable(GlobalVariable variable)
        {
            getStylesheetPackage().addGlobalVariable(variable);
        }

        /// <summary>Add a global variable compiled elsewhere (that of a query module, for saxon:import-query) with the given visibility.</summary>
        public void addGlobalVariable(GlobalVariable variable, Visibility visibility)
        {
            variable.makeDeclaringComponent(visibility, getStylesheetPackage());
            addGlobalVariable(variable);
        }

        /// <summary>Make a function of a query module (imported by saxon:import-query) callable from the stylesheet.</summary>
        public void declareXQueryFunction(query.XQueryFunction function)
        {
            if (queryFunctions == null)
            {
                queryFunctions = new ExecutableFunctionLibrary(getConfiguration());
                getFunctionLibrary().addFunctionLibrary(queryFunctions);
            }
            queryFunctions.addFunction(function.getUserFunction());
        }

        /// <summary>Check an attribute set declared streamable against the streamability rules; without streaming, it is simply not streamed.</summary>
        protected internal virtual void checkStreamability(AttributeSet aSet)
        {
        }

        /// <summary>A global variable already computing the same expression, or null (none are shared in this edition).</summary>
        public virtual GlobalVariable getEquivalentVariable(Expression select) => null;

        // ---- named templates and functions ----

        /// <summary>Index a named template; of two with the same name, the higher precedence wins; equal precedence is XTSE0660.</summary>
        public void indexNamedTemplate(ComponentDeclaration decl, StructuredQName name) =>
            index(templateIndex, name, decl, "Duplicate named template " + name.getDisplayName(), "XTSE0660");

        public ComponentDeclaration getNamedTemplate(StructuredQName name) => templateIndex.TryGetValue(name, out ComponentDeclaration d) ? d : null;

        /// <summary>Index a stylesheet function by name and arity; equal precedence is XTSE0770.</summary>
        public void indexFunction(ComponentDeclaration decl, SymbolicName.F name) =>
            index(functionIndex, name, decl, "Duplicate function declaration " + name, "XTSE0770");

        /// <summary>The xsl:function with this name and arity, or null.</summary>
        public XSLFunction getFunction(SymbolicName.F name) => functionIndex.TryGetValue(name, out ComponentDeclaration d) ? (XSLFunction)d.getSourceElement() : null;


        // ---- packages ----

        /// <summary>Use a library package, with the xsl:accept elements that say which of its components are seen here.</summary>
        public void addUsedPackage(StylesheetPackage package, List<XSLAccept> accepts)
        {
            usedPackages.Add((package, accepts));
            getStylesheetPackage().addUsedPackage(package,
                System.Linq.Enumerable.Where(package.getComponentIndex().Values, c => !accepted(accepts, c.getActor().getSymbolicName())));
        }

        /// <summary>A public (or final) component of a used package that its xsl:accept elements do not hide, or null.</summary>
        public Component getUsedComponent(SymbolicName name)
        {
            foreach ((StylesheetPackage package, List<XSLAccept> accepts) in usedPackages)
            {
                Component c = package.getComponent(name);
                if (c != null && (c.getVisibility() == Visibility.PUBLIC || c.getVisibility() == Visibility.FINAL) && accepted(accepts, name))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>The public (or final) stylesheet function of a used package with the name and arity, or null.</summary>
        public XSLFunction getUsedFunction(SymbolicName.F name)
        {
            foreach ((StylesheetPackage package, List<XSLAccept> accepts) in usedPackages)
            {
                foreach (FunctionLibrary lib in package.getFunctionLibrary()?.getLibraryList() ?? new List<FunctionLibrary>())
                {
                    if (lib is StylesheetFunctionLibrary s && s.getStylesheetModule().getFunction(name) is XSLFunction f
                        && (f.getVisibility() == Visibility.PUBLIC || f.getVisibility() == Visibility.FINAL) && accepted(accepts, name))
                    {
                        return f;
                    }
                }
            }
            return null;
        }

        /// <summary>The components of a compiled package that a using package can see (public, final or abstract ones), with their visibilities.</summary>
        public static List<(SymbolicName name, Visibility visibility)> getComponents(StylesheetPackage package)
        {
            List<(SymbolicName, Visibility)> list = new List<(SymbolicName, Visibility)>();
            foreach (KeyValuePair<SymbolicName, Component> c in package.getComponentIndex())
            {
                list.Add((c.Key, c.Value.getVisibility()));
            }
            foreach (FunctionLibrary lib in package.getFunctionLibrary()?.getLibraryList() ?? new List<FunctionLibrary>())
            {
                if (lib is StylesheetFunctionLibrary s)
                {
                    foreach (KeyValuePair<SymbolicName.F, ComponentDeclaration> f in s.getStylesheetModule().functionIndex)
                    {
                        list.Add((f.Key, ((XSLFunction)f.Value.getSourceElement()).getVisibility()));
                    }
                }
            }
            list.RemoveAll(c => c.Item2 != Visibility.PUBLIC && c.Item2 != Visibility.FINAL && c.Item2 != Visibility.ABSTRACT);
            return list;
        }

        private static bool accepted(List<XSLAccept> accepts, SymbolicName name)
        {
            for (int i = accepts.Count - 1; i >= 0; i--)
            {
                if (accepts[i].getVisibilityOf(name.getComponentKind(), name.getComponentName()) is Visibility v)
                {
                    return v != Visibility.HIDDEN;
                }
            }
            return true;
        }

        public void addExpose(XSLAccept expose)
        {
            exposes.Add(expose);
        }

        /// <summary>The visibility of one of the package's own components: as declared, else as xsl:expose says, else private.</summary>
        public Visibility getVisibility(int kind, StructuredQName name, Visibility? declared)
        {
            if (declared != null)
            {
                return declared.Value;
            }
            for (int i = exposes.Count - 1; i >= 0; i--)
            {
                if (exposes[i].getVisibilityOf(kind, name) is Visibility v)
                {
                    return v;
                }
            }
            return Visibility.PRIVATE;
        }

        // ---- namespace aliases ----

        /// <summary>Record an xsl:namespace-alias; of two for one namespace, the higher precedence wins (equal precedence, XTSE0810).</summary>
        public void addNamespaceAlias(ComponentDeclaration decl, NamespaceUri stylesheetUri, string resultPrefix, NamespaceUri resultUri)
        {
            if (namespaceAliases.TryGetValue(stylesheetUri, out var other))
            {
                if (other.precedence == decl.getPrecedence() && !other.uri.Equals(resultUri))
                {
                    decl.getSourceElement().compileError("Conflicting namespace aliases for " + stylesheetUri, "XTSE0810");
                }
                if (other.precedence > decl.getPrecedence())
                {
                    return;
                }
            }
            namespaceAliases[stylesheetUri] = (resultPrefix, resultUri, decl.getPrecedence());
        }

        /// <summary>The prefix and namespace that literal result elements in the namespace are output with, or null if it has no alias.</summary>
        public (string prefix, NamespaceUri uri)? getNamespaceAlias(NamespaceUri uri) =>
            namespaceAliases.TryGetValue(uri, out var a) ? (a.prefix, a.uri) : ((string, NamespaceUri)?)null;

        // ---- character maps ----

        /// <summary>Index a declaration of a character map; of two with one name, the later (of higher precedence) is kept.</summary>
        public void indexCharacterMap(StructuredQName name, XSLCharacterMap map) => characterMaps[name] = map;

        /// <summary>The declaration of the character map of the given name, or null.</summary>
        public XSLCharacterMap getCharacterMapDeclaration(StructuredQName name) => characterMaps.GetValueOrDefault(name);

        // ---- attribute sets ----

        /// <summary>Index a declaration of an attribute set; the declarations of one name are merged.</summary>
        public void indexAttributeSet(ComponentDeclaration decl, StructuredQName name)
        {
            if (!attributeSets.TryGetValue(name, out var entry))
            {
                AttributeSet set = new AttributeSet();
                set.setName(name);
                set.setPackageData(getStylesheetPackage());
                attributeSets[name] = entry = (set, new List<ComponentDeclaration>());
            }
            entry.Item2.Add(decl);
        }

        /// <summary>The attribute set of the given name, or null.</summary>
        public AttributeSet getAttributeSet(StructuredQName name) => attributeSets.TryGetValue(name, out var entry) ? entry.Item1 : null;

        /// <summary>Give each attribute set the bodies of its declarations, lowest precedence first, and make it a component.</summary>
        private void completeAttributeSets()
        {
            foreach ((AttributeSet set, List<ComponentDeclaration> decls) in attributeSets.Values)
            {
                List<Expression> bodies = new List<Expression>();
                foreach (ComponentDeclaration d in System.Linq.Enumerable.OrderBy(decls, d => d.getPrecedence()))
                {
                    bodies.Add(((XSLAttributeSet)d.getSourceElement()).getCompiledBody());
                }
                Expression body = expr.instruct.Block.makeBlock(bodies);
                StyleElement.allocateSlots(body, 0, set.getStackFrameMap());
                set.setBody(body);
                getStylesheetPackage().addComponent(set.makeDeclaringComponent(Visibility.PRIVATE, getStylesheetPackage()));
            }
        }
    }
}
