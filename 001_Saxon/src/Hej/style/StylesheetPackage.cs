namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Ejava.util;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// A compiled stylesheet package: its components (templates, functions, variables, modes,
    /// ...) indexed by symbolic name, its modes and rules, global variables, output definitions
    /// and function library; the basis of the PreparedStylesheet that runs it.
    /// </summary>
    public class StylesheetPackage : PackageData
    {
        protected readonly Configuration config;
        private RuleManager ruleManager;
        private readonly Dictionary<SymbolicName, Component> componentIndex = new Dictionary<SymbolicName, Component>();
        protected Properties defaultOutputProperties = new Properties();
        protected Dictionary<StructuredQName, Properties> namedOutputProperties = new Dictionary<StructuredQName, Properties>();
        private FunctionLibraryList functionLibrary;
        private StructuredQName defaultMode;
        protected SelectedElementsSpaceStrippingRule stripperRules;
        private readonly serialize.CharacterMapIndex characterMapIndex = new serialize.CharacterMapIndex();

        public StylesheetPackage(Configuration config) : base(config)
        {
            this.config = config;
        }

        /// <summary>Which whitespace text nodes are stripped from source documents (xsl:strip-space, xsl:preserve-space).</summary>
        public SpaceStrippingRule getSpaceStrippingRule() => getStripperRules();

        public RuleManager getRuleManager() => ruleManager;

        public void setRuleManager(RuleManager manager)
        {
            ruleManager = manager;
        }

        /// <summary>Add a component under its symbolic name.</summary>
        public void addComponent(Component component)
        {
            componentIndex[component.getActor().getSymbolicName()] = component;
        }

        public Component getComponent(SymbolicName name) => componentIndex.TryGetValue(name, out Component c) ? c : null;

        public IDictionary<SymbolicName, Component> getComponentIndex() => componentIndex;

        public override void addGlobalVariable(GlobalVariable variable)
        {
            base.addGlobalVariable(variable);
            addComponent(variable.getDeclaringComponent() ?? variable.makeDeclaringComponent(Visibility.PRIVATE, this));
        }

        public FunctionLibraryList getFunctionLibrary() => functionLibrary;

        public void setFunctionLibrary(FunctionLibraryList library)
        {
            functionLibrary = library;
        }

        /// <summary>The mode used when no initial mode is chosen (default-mode of the package element), null for the unnamed mode.</summary>
        public StructuredQName getDefaultMode() => defaultMode;

        public void setDefaultMode(StructuredQName mode)
        {
            defaultMode = mode;
        }

        /// <summary>The properties of an output definition, made (empty) if asked for the first time; the unnamed one for a null name.</summary>
        public Properties obtainNamedOutputProperties(StructuredQName name)
        {
            if (name == null)
            {
                return defaultOutputProperties;
            }
            if (!namedOutputProperties.TryGetValue(name, out Properties p))
            {
                namedOutputProperties[name] = p = new Properties();
            }
            return p;
        }

        public Properties getNamedOutputProperties(StructuredQName name) =>
            name == null ? defaultOutputProperties : namedOutputProperties.TryGetValue(name, out Properties p) ? p : null;

        /// <summary>The rules of xsl:strip-space and xsl:preserve-space for source documents (by default, keep all whitespace).</summary>
        public SpaceStrippingRule getStripperRules() => (SpaceStrippingRule)stripperRules ?? NoElementsSpaceStrippingRule.INSTANCE;

        public void addStripperRule(pattern.qname.QNameTest test, bool preserve, int precedence, double priority)
        {
            stripperRules ??= new SelectedElementsSpaceStrippingRule();
            stripperRules.addRule(test, preserve, precedence, priority);
        }

        /// <summary>The character maps (xsl:character-map) of the package.</summary>
        public serialize.CharacterMapIndex getCharacterMapIndex() => characterMapIndex;

        /// <summary>
        /// Make the executable ready to run this package: its global parameters, library and output properties. An abstract component
        /// of the package, or of a package it uses, that is neither overridden nor hidden is XTSE3080.
        /// </summary>
        public virtual void updatePreparedStylesheet(PreparedStylesheet pss)
        {
            foreach (Component c in System.Linq.Enumerable.Concat(componentIndex.Values, System.Linq.Enumerable.SelectMany(usedPackages, u => u.componentIndex.Values)))
            {
                if (c.getVisibility() == Visibility.ABSTRACT && !overriddenComponents.ContainsValue(c) && !hiddenComponents.Contains(c))
                {
                    throw new XPathException("The abstract component " + c + " has not been overridden", "XTSE3080");
                }
            }
            pss.setTopLevelPackage(this);
            pss.setFunctionLibrary(functionLibrary);
            pss.setPrimarySerializationProperties(new serialize.SerializationProperties(defaultOutputProperties, characterMapIndex));
            pss.setSchemaAware(isSchemaAware());
            pss.setCreatesSecondaryResult(createsSecondaryResultDocuments);
            foreach (GlobalVariable v in getGlobalVariableList())
            {
                if (v is GlobalParam p && !p.isStaticParam())
                {
                    pss.registerGlobalParameter(p);
                }
            }
        }

        private bool createsSecondaryResultDocuments;
        private bool declaredModes;
        private bool implicitPackage = true;
        private readonly List<StylesheetPackage> usedPackages = new List<StylesheetPackage>();

        /// <summary>What the package requires of the global context item (xsl:global-context-item), or null.</summary>
        protected GlobalContextRequirement globalContextRequirement;

        /// <summary>The components of used packages that their xsl:accept elements hide from this package.</summary>
        protected readonly List<Component> hiddenComponents = new List<Component>();

        /// <summary>The components of used packages that xsl:override declarations of this package replace, by name.</summary>
        protected readonly Dictionary<SymbolicName, Component> overriddenComponents = new Dictionary<SymbolicName, Component>();

        /// <summary>True if every mode the package uses must be declared (declared-modes="yes" on xsl:package).</summary>
        public bool isDeclaredModes() => declaredModes;

        public void setDeclaredModes(bool declared)
        {
            declaredModes = declared;
        }

        /// <summary>True if the principal module is an xsl:stylesheet or xsl:transform rather than an xsl:package.</summary>
        public bool isImplicitPackage() => implicitPackage;

        public void setImplicitPackage(bool isImplicit)
        {
            implicitPackage = isImplicit;
        }

        /// <summary>The packages this one uses (xsl:use-package).</summary>
        public IEnumerable<StylesheetPackage> getUsedPackages() => usedPackages;

        /// <summary>Note a package used, with those of its components that the using package does not see.</summary>
        public void addUsedPackage(StylesheetPackage package, IEnumerable<Component> hidden)
        {
            usedPackages.Add(package);
            hiddenComponents.AddRange(hidden);
        }

        /// <summary>Note a component of a used package that an xsl:override declaration replaces.</summary>
        public void addOverriddenComponent(Component overridden)
        {
            overriddenComponents[overridden.getActor().getSymbolicName()] = overridden;
        }

        /// <summary>
        /// Give the references from the package's components and template rules binding slots: a template rule binds through
        /// the component of its mode (a named template that is also a template rule, through the same bindings).
        /// </summary>
        public void allocateBindingSlots()
        {
            Dictionary<Expression, Component> ruleBodies = new Dictionary<Expression, Component>();
            foreach (Mode m in ruleManager.getAllNamedModes().Append(ruleManager.getUnnamedMode()))
            {
                m.processRules(r => { if (r.getAction() is TemplateRule t) ruleBodies[t.getBody()] = t.getMode().getDeclaringComponent(); });
            }
            foreach (KeyValuePair<Expression, Component> r in ruleBodies)
            {
                Actor.allocateBindingSlotsRecursive(this, r.Value.getActor(), r.Key, r.Value.getComponentBindings());
            }
            foreach (Component c in componentIndex.Values)
            {
                if (c.getActor().getBody() is Expression body)
                {
                    if (ruleBodies.TryGetValue(body, out Component mode))
                    {
                        c.setComponentBindings(mode.getComponentBindings());
                    }
                    else
                    {
                        Actor.allocateBindingSlotsRecursive(this, c.getActor(), body, c.getComponentBindings());
                    }
                }
            }
        }

        private readonly Dictionary<Actor, Component> usedComponentCopies = new Dictionary<Actor, Component>();

        /// <summary>The copy in this package of a used package's component with the given actor, or null.</summary>
        public Component getUsedComponentCopy(Actor actor) => usedComponentCopies.TryGetValue(actor, out Component c) ? c : null;

        /// <summary>
        /// Copy the components of a used package (its own, modes among them, and those it copied in turn) into this package, their
        /// bindings re-targeted to the overriding components of this package or else to the other copies.
        /// </summary>
        public void copyUsedComponents(StylesheetPackage used)
        {
            Dictionary<Component, Component> copies = new Dictionary<Component, Component>();
            foreach (Component c in System.Linq.Enumerable.Concat(used.componentIndex.Values, used.usedComponentCopies.Values))
            {
                copies[c] = Component.makeComponent(c.getActor(), c.getVisibility(), c.getVisibilityProvenance(), this, c.getDeclaringPackage());
                copies[c].setBaseComponent(c);
            }
            foreach (Component copy in copies.Values)
            {
                copy.setComponentBindings(copy.getBaseComponent().getComponentBindings().ConvertAll(b => new ComponentBinding(b.getSymbolicName(),
                    overriddenComponents.TryGetValue(b.getSymbolicName(), out Component o) && o == b.getTarget()
                    ? getComponent(b.getSymbolicName()) ?? ruleManager.obtainMode(b.getSymbolicName().getComponentName(), false)
                    : copies.TryGetValue(b.getTarget(), out Component t) ? t : b.getTarget())));
                usedComponentCopies[copy.getActor()] = copy;
            }
        }

        public void setGlobalContextRequirement(GlobalContextRequirement requirement)
        {
            globalContextRequirement = requirement;
        }

        /// <summary>Note that the package contains xsl:result-document.</summary>
        public void setCreatesSecondaryResultDocuments(bool creates)
        {
            createsSecondaryResultDocuments = creates;
        }

        private string packageName;
        private trans.packages.PackageVersion packageVersion;

        /// <summary>The name of the package (the name of xsl:package), or null.</summary>
        public string getPackageName() => packageName;

        public void setPackageName(string name)
        {
            packageName = name;
        }

        public trans.packages.PackageVersion getPackageVersion() => packageVersion;

        public void setPackageVersion(trans.packages.PackageVersion version)
        {
            packageVersion = version;
        }

        /// <summary>
        /// Write the package in exported form. Exporting a package is licensed: this package refuses, writing nothing; the
        /// licensed edition's package (StylesheetPackageEE) exports.
        /// </summary>
        public virtual void export(trace.ExpressionPresenter presenter)
        {
            throw new XPathException("Exporting a package requires a license");
        }

        private bool stripsTypeAnnotations;

        /// <summary>True if type annotations of input documents are stripped (input-type-annotations="strip").</summary>
        public bool isStripsTypeAnnotations() => stripsTypeAnnotations;

        public void setStripsTypeAnnotations(bool strips)
        {
            stripsTypeAnnotations = strips;
        }

        /// <summary>Switch streaming off for the package; without streaming in this edition, nothing to switch.</summary>
        public virtual void setFallbackToNonStreaming()
        {
        }

        /// <summary>True if the package is run without streaming: always, in this edition.</summary>
        public virtual bool isFallbackToNonStreaming() => true;

        /// <summary>True if template rules are compiled when first used: never, in this edition.</summary>
        public virtual bool isJustInTimeCompilation() => false;

        /// <summary>Ask for template rules to be compiled when first used; this edition compiles them at once, so the request is not kept.</summary>
        public virtual void setJustInTimeCompilation(bool justInTimeCompilation)
        {
        }

        /// <summary>Note that the package cannot be exported, and why; this edition exports no package, so nothing to note.</summary>
        public virtual void markNonExportable(string message, string errorCode)
        {
        }

        /// <summary>Add the interactive XSLT (browser) function libraries, version 1 or 3; they exist only in editions that compile for the browser.</summary>
        protected internal virtual void addIxslFunctionLibrary(functions.FunctionLibraryList functionLibrary)
        {
        }

        protected internal virtual void addIxsl3FunctionLibrary(functions.FunctionLibraryList functionLibrary)
        {
        }

        /// <summary>Add a library of stubs for functions bound only at run time in the browser; as for the interactive libraries.</summary>
        protected internal virtual void addStubFunctionLibrary(functions.FunctionLibrary stubFunctions)
        {
        }
    }
}
