namespace Saxon.Hej.trans
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.functions;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.style;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// Rebuilds a package from its exported (SEF) form: each element of exported code is turned
    /// back into an expression by the reader registered for its name in eMap; editions register
    /// readers for the constructs they add. Work that needs the whole package (binding references
    /// to components) is queued as completion actions.
    /// </summary>
    public class PackageLoaderHE
    {
        /// <summary>Rebuilds the expression an exported element stands for.</summary>
        public delegate Expression ExpressionLoader(PackageLoaderHE loader, NodeInfo element);

        /// <summary>The readers of exported elements, by element name.</summary>
        public static readonly IDictionary<string, ExpressionLoader> eMap = new Dictionary<string, ExpressionLoader>();

        private readonly Configuration config;
        private readonly Stack<StylesheetPackage> packStack = new Stack<StylesheetPackage>();
        private StylesheetPackage topLevelPackage;

        /// <summary>Actions run once the whole package has been read.</summary>
        public readonly List<Action> completionActions = new List<Action>();

        public PackageLoaderHE(Configuration config)
        {
            this.config = config;
            // Sequence types in attributes are parsed against this context, so the xs and fn
            // prefixes resolve in them.
            env = new sxpath.IndependentContext(config);
            env.declareNamespace("xs", NamespaceUri.SCHEMA);
            env.declareNamespace("fn", NamespaceUri.FN);
        }

        // The static context of the code read, the local variables in scope while reading it, and the actors of the
        // package (made before any body is read, so that references to them can be bound as they are read).
        private readonly sxpath.IndependentContext env;
        private readonly List<LocalBinding> localBindings = new List<LocalBinding>();
        private readonly Dictionary<SymbolicName, Actor> actors = new Dictionary<SymbolicName, Actor>();
        private readonly Dictionary<string, Component> componentsById = new Dictionary<string, Component>();
        private FunctionLibraryList functionLibrary;

        /// <summary>Read a package exported by the licensed edition's StylesheetPackage.export into the (new, empty) package given.</summary>
        public void loadPackage(Ejavax.xml.transform.Source source, StylesheetPackage pack)
        {
            tree.tiny.TinyBuilder builder = new tree.tiny.TinyBuilder(config.makePipelineConfiguration());
            @event.Sender.send(source, builder, null);
            // A document has a single element child, so LastOrDefault yields the document element.
            // Only its local name is checked, not its namespace.
            NodeInfo packageElement = childElements(builder.getCurrentRoot()).LastOrDefault();
            if (packageElement == null || packageElement.getLocalPart() != "package")
            {
                throw new XPathException("The exported package has no package element", "SXPK0002");
            }
            loadPackageElement(packageElement, pack);
        }

        private void loadPackageElement(NodeInfo element, StylesheetPackage pack)
        {
            readSchemaNamespaces(element);
            // Only the outermost call sets it; the recursive calls for used packages leave it as
            // it is.
            topLevelPackage ??= pack;
            foreach (NodeInfo e in childElements(element))
            {
                // Used packages are read in full, recursively, before any component of this
                // package is made.
                if (e.getLocalPart() == "package")
                {
                    // A used package is read first, so that references to its components can be bound.
                    StylesheetPackage used = config.makeStylesheetPackage();
                    used.setRuleManager(new RuleManager(used, config.getDefaultXsltCompilerInfo()));
                    loadPackageElement(e, used);
                    // Registered with an empty list of components.
                    pack.addUsedPackage(used, new List<Component>());
                }
            }
            // Pushed only after the used packages are done, so while they are read the stack top
            // is the used package. It is popped at the end of this method.
            packStack.Push(pack);
            readSchemata(element, config.getDefaultXsltCompilerInfo().getPreLoadedSchemata());
            env.setPackageData(pack);
            pack.setPackageName(element.getAttributeValue(NamespaceUri.NULL, "name"));
            string packageVersion = element.getAttributeValue(NamespaceUri.NULL, "packageVersion");
            pack.setPackageVersion(packageVersion == null ? null : new packages.PackageVersion(packageVersion));
            // An absent version reads as int.MinValue and so falls to the 3.1 function library
            // below.
            int version = getIntegerAttribute(element, "version");
            pack.setHostLanguage(Saxon.Api.HostLanguage.XSLT, version);
            pack.setDefaultMode(getQNameAttribute(element, "defaultMode"));
            pack.setStripsTypeAnnotations(element.getAttributeValue(NamespaceUri.NULL, "stripType") == "1");
            // For example, version 30 gets the 3.1 library, while 40 or more gets the 4.0 library.
            functionLibrary = config.makeStandardFunctionLibrary(version >= 40 ? 40 : 31);
            functionLibrary.addFunctionLibrary(config.getXSLTFunctionSet(version));
            addVendorFunctionLibrary(functionLibrary, config);
            ExecutableFunctionLibrary userFunctions = new ExecutableFunctionLibrary(config);
            // User functions are added to this library as their actors are made, so calls to them
            // resolve while the bodies are read.
            functionLibrary.addFunctionLibrary(userFunctions);
            // This takes two passes. Every actor is made and registered first, then the bodies are
            // read, so a body can refer to a component declared after it.
            List<(NodeInfo actorElement, Actor actor)> bodies = new List<(NodeInfo, Actor)>();
            foreach (NodeInfo co in childElements(element))
            {
                if (co.getLocalPart() != "co")
                {
                    continue;
                }
                // The first child element of a co element is the actor element.
                NodeInfo a = childElements(co).FirstOrDefault();
                Actor actor = makeActor(a, pack);
                // Parsed case-insensitively, so "public" gives PUBLIC. A co element without vis
                // fails, since Enum.Parse throws on null.
                Visibility vis = Enum.Parse<Visibility>(co.getAttributeValue(NamespaceUri.NULL, "vis"), true);
                // An actor that already has a declaring component keeps it; a mode, got from the
                // rule manager, may have one. Otherwise a component is made with this visibility.
                Component c = actor.getDeclaringComponent() ?? actor.makeDeclaringComponent(vis, pack);
                c.setVisibility(vis, VisibilityProvenance.EXPLICIT);
                actor.setPackageData(pack);
                // A later actor with the same symbolic name replaces the earlier one here.
                actors[actor.getSymbolicName()] = actor;
                // These ids link the overridden list, read later in readPackagePart, back to the
                // components.
                componentsById[co.getAttributeValue(NamespaceUri.NULL, "id")] = c;
                // Global variables go through addGlobalVariable. Modes are not added at all,
                // because the rule manager holds them. Every other actor is added as a component.
                if (actor is GlobalVariable gv)
                {
                    pack.addGlobalVariable(gv);
                }
                else if (!(actor is Mode))
                {
                    pack.addComponent(c);
                }
                if (actor is UserFunction uf)
                {
                    userFunctions.addFunction(uf);
                }
                bodies.Add((a, actor));
            }
            foreach ((NodeInfo a, Actor actor) in bodies)
            {
                readActor(a, actor);
            }
            // Runs after all bodies have been read. The elements handled already (co, package,
            // schema, accumulator) are passed over in readPackagePart.
            foreach (NodeInfo e in childElements(element))
            {
                readPackagePart(e, pack);
            }
            // Runs the actions queued while this package's bodies and parts were read, while the
            // package is still on the stack. A used package ran and cleared its own actions before
            // this one was pushed.
            runCompletionActions();
            pack.getRuleManager().completeModes();
            // References go through bindings, which a package using this one re-targets to its overrides (xsl:override).
            pack.allocateBindingSlots();
            // The copies of the used components bind to the components of the package that override them, as when the package was compiled.
            foreach (StylesheetPackage used in pack.getUsedPackages())
            {
                pack.copyUsedComponents(used);
            }
            // With all rules known, a streamable mode checks and inverts its reloaded template rules.
            foreach (Mode m in pack.getRuleManager().getAllNamedModes().Append(pack.getRuleManager().getUnnamedMode()))
            {
                ((SimpleMode)m).prepareStreamability();
            }
            pack.setFunctionLibrary(functionLibrary);
            packStack.Pop();
        }

        /// <summary>The (empty) actor an exported actor element stands for.</summary>
        private Actor makeActor(NodeInfo a, StylesheetPackage pack)
        {
            StructuredQName name = getQNameAttribute(a, "name");
            switch (a.getLocalPart())
            {
                case "template":
                    return new NamedTemplate(name);
                case "function":
                    // The exported flags choose the function object; this edition makes a plain
                    // UserFunction whatever they are.
                    UserFunction f = makeFunction(flags(a));
                    f.setFunctionName(name);
                    List<UserFunctionParameter> parameters = new List<UserFunctionParameter>();
                    foreach (NodeInfo arg in childElements(a))
                    {
                        if (arg.getLocalPart() == "arg")
                        {
                            UserFunctionParameter p = new UserFunctionParameter();
                            p.setVariableQName(getQNameAttribute(arg, "name"));
                            p.setRequiredType(getSequenceTypeAttribute(arg, "as"));
                            // Slots follow the order of the arg elements: the first is slot 0, the
                            // second slot 1.
                            p.setSlotNumber(parameters.Count);
                            parameters.Add(p);
                        }
                    }
                    f.setParameterDefinitions(parameters.ToArray());
                    f.setResultType(getSequenceTypeAttribute(a, "as"));
                    return f;
                case "globalVariable":
                case "globalParam":
                    GlobalVariable v = a.getLocalPart() == "globalParam" ? new GlobalParam() : new GlobalVariable();
                    v.setVariableQName(name);
                    v.setRequiredType(getSequenceTypeAttribute(a, "as"));
                    if (v is GlobalParam gp)
                    {
                        // Flag r marks a required parameter and s a static one; with no flags
                        // attribute, it is neither.
                        string flags = a.getAttributeValue(NamespaceUri.NULL, "flags") ?? "";
                        gp.setRequiredParam(flags.Contains('r'));
                        gp.setStatic(flags.Contains('s'));
                    }
                    return v;
                case "mode":
                    Mode mode = pack.getRuleManager().obtainMode(name, true).getActor();
                    // Flag s marks a streamable mode.
                    mode.setStreamable(flags(a).Contains('s'));
                    // Without onNo, the mode uses the text-only-copy built-in rules.
                    mode.setBuiltInRuleSet(rules.BuiltInRuleSet.forName(a.getAttributeValue(NamespaceUri.NULL, "onNo") ?? "text-only-copy"));
                    return mode;
                case "accumulator":
                    Accumulator acc = new Accumulator();
                    acc.setAccumulatorName(name);
                    acc.setType(getSequenceTypeAttribute(a, "as"));
                    // Flag u marks an accumulator that applies to every document; flag s marks one
                    // declared streamable.
                    acc.setUniversallyApplicable(flags(a).Contains('u'));
                    acc.setDeclaredStreamable(flags(a).Contains('s'));
                    // Pre-descent and post-descent rules each go into a mode of their own, named
                    // after the accumulator; readActor fills them.
                    acc.setPreDescentRules(new SimpleMode(name));
                    acc.setPostDescentRules(new SimpleMode(name));
                    // Registered now, in the first pass, so a useAcc list can be resolved once
                    // reading ends.
                    pack.getAccumulatorRegistry().addAccumulator(acc);
                    return acc;
                case "attribute-set":
                    AttributeSet set = new AttributeSet();
                    set.setName(name);
                    return set;
                default:
                    // Any other element inside a co element stops the load.
                    throw new XPathException("Unknown component " + Err.wrap(a.getLocalPart()) + " in exported package", "SXPK0002");
            }
        }

        /// <summary>Read the body of an actor (or a mode's template rules), with the actor's stack frame.</summary>
        private void readActor(NodeInfo a, Actor actor)
        {
            // Each actor is read with no enclosing local variables in scope; only a function's
            // parameters are bound from the start.
            localBindings.Clear();
            if (actor is UserFunction uf)
            {
                localBindings.AddRange(uf.getParameterDefinitions());
            }
            if (actor is Accumulator acc)
            {
                // The initial value expression has its own frame, sized by the slots attribute.
                acc.setSlotManagerForInitialValueExpression(new SlotManager(getIntegerAttribute(a, "slots")));
                Expression init = getExpressionWithRole(a, "init");
                ExpressionTool.setDeepRetainedStaticContext(init, new RetainedStaticContext(env));
                acc.setInitialValueExpression(init);
                foreach (NodeInfo phase in childElements(a))
                {
                    if (phase.getLocalPart() == "pre" || phase.getLocalPart() == "post")
                    {
                        // Accumulator rules are read with no template mode, which makes readRules
                        // build accumulator rules.
                        readRules(phase, phase.getLocalPart() == "pre" ? acc.getPreDescentRules() : acc.getPostDescentRules(), null);
                    }
                }
                acc.getPreDescentRules().allocateAllPatternSlots();
                acc.getPostDescentRules().allocateAllPatternSlots();
                // An accumulator has no body or stack frame of its own, so reading stops here.
                return;
            }
            if (actor is SimpleMode mode)
            {
                string useAcc = a.getAttributeValue(NamespaceUri.NULL, "useAcc");
                if (useAcc != null)
                {
                    // The names are resolved only when the completion actions run. They resolve
                    // against the package then on top of the stack, or the top-level package if
                    // the stack is empty.
                    addCompletionAction(() =>
                    {
                        HashSet<Accumulator> accs = new HashSet<Accumulator>();
                        foreach (string n in useAcc.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        {
                            accs.Add(packStack.Count > 0 ? packStack.Peek().getAccumulatorRegistry().getAccumulator(StructuredQName.fromEQName40(n))
                                : topLevelPackage.getAccumulatorRegistry().getAccumulator(StructuredQName.fromEQName40(n)));
                        }
                        mode.setAccumulators(accs);
                    });
                }
                // A mode's rules are template rules of that same mode.
                readRules(a, mode, mode);
                return;
            }
            // The slots attribute gives the size of the stack frame the body uses.
            actor.setStackFrameMap(new SlotManager(getIntegerAttribute(a, "slots")));
            Expression body = readBody(a);
            if (actor is NamedTemplate nt)
            {
                nt.setRequiredType(getSequenceTypeAttribute(a, "as"));
            }
            if (actor is GlobalVariable gv)
            {
                // A global variable gets its body through init as well as through setBody.
                gv.init(body, gv.getVariableQName());
            }
            actor.setBody(body);
        }

        /// <summary>
        /// Add to a mode the rules exported in an element: each a templateRule with its ranking and match pattern, and as its
        /// action a template (of a mode of templates) or an accRule (of the rules of an accumulator, with $value in slot 0).
        /// </summary>
        private void readRules(NodeInfo element, SimpleMode mode, Mode templateMode)
        {
            foreach (NodeInfo r in childElements(element))
            {
                // Each rule starts with no local variables in scope.
                localBindings.Clear();
                Pattern p = (Pattern)getExpressionWithRole(r, "match");
                ExpressionTool.setDeepRetainedStaticContext(p, new RetainedStaticContext(env));
                // The match pattern is the child with role match, and the action is the second
                // child element.
                NodeInfo t = childElements(r).ElementAtOrDefault(1);
                rules.RuleTarget target;
                if (templateMode != null)
                {
                    TemplateRule tr = config.makeTemplateRule();
                    tr.setMatchPattern(p);
                    tr.setMode(templateMode);
                    tr.setDeclaredStreamable(templateMode.isDeclaredStreamable());
                    tr.setStackFrameMap(new SlotManager(getIntegerAttribute(t, "slots")));
                    tr.setBody(readBody(t));
                    target = tr;
                }
                else
                {
                    // An accumulator rule sees the current accumulated value as $value, bound to
                    // slot 0 of its frame.
                    LocalVariableBinding value = new LocalVariableBinding(new StructuredQName("", NamespaceUri.NULL, "value"), SequenceType.ANY_SEQUENCE);
                    value.setSlotNumber(0);
                    localBindings.Add(value);
                    // Flag p is passed to the rule's constructor, and flag c makes the rule
                    // capturing.
                    AccumulatorRule rule = new AccumulatorRule(readBody(t), new SlotManager(getIntegerAttribute(t, "slots")), flags(t).Contains('p'));
                    rule.setCapturing(flags(t).Contains('c'));
                    target = rule;
                }
                // prio is parsed with the invariant culture, so "0.5" reads the same under any
                // locale. A missing part reads as int.MinValue, which Math.Max turns into 0; prec,
                // minPrec and seq are passed as read.
                mode.addRule(p, target, getIntegerAttribute(r, "prec"), getIntegerAttribute(r, "minPrec"),
                    double.Parse(r.getAttributeValue(NamespaceUri.NULL, "prio"), global::System.Globalization.CultureInfo.InvariantCulture),
                    getIntegerAttribute(r, "seq"), Math.Max(0, getIntegerAttribute(r, "part")));
            }
        }

        /// <summary>The expression of the last child element (the body, after any arg elements), with the static context of loaded code.</summary>
        private Expression readBody(NodeInfo actorElement)
        {
            // Given children arg, arg, body, the body is the third: every arg is passed over and
            // the last other element wins.
            NodeInfo last = null;
            foreach (NodeInfo e in childElements(actorElement))
            {
                if (e.getLocalPart() != "arg")
                {
                    last = e;
                }
            }
            if (last == null)
            {
                // An actor element with no body child gives a null body.
                return null;
            }
            Expression body = loadExpression(last);
            ExpressionTool.setDeepRetainedStaticContext(body, new RetainedStaticContext(env));
            return body;
        }

        /// <summary>Read the parts of a package element that are not components: keys, outputs, character maps, whitespace rules, decimal formats.</summary>
        private void readPackagePart(NodeInfo e, StylesheetPackage pack)
        {
            switch (e.getLocalPart())
            {
                // These are read elsewhere, so they are passed over here.
                case "co":
                case "package":
                case "schema": // the schemas, read by readSchemata
                case "accumulator": // the accumulators once more, each read already from its co element
                    break;
                case "overridden":
                    // The components of used packages that this package overrides (xsl:override), by the numbers they were read with.
                    foreach (NodeInfo co in childElements(e))
                    {
                        // Every id must be one read from a co element; an unknown id throws
                        // KeyNotFoundException.
                        pack.addOverriddenComponent(componentsById[co.getAttributeValue(NamespaceUri.NULL, "id")]);
                    }
                    break;
                case "glob":
                    GlobalContextRequirement gcr = new GlobalContextRequirement();
                    gcr.setRequiredItemType(getSequenceTypeAttribute(e, "type").getPrimaryType());
                    // The context item is external unless the flags hold 'a'.
                    gcr.setExternal(!(e.getAttributeValue(NamespaceUri.NULL, "flags") ?? "").Contains('a'));
                    gcr.setDefaultValue(getFirstChildExpression(e));
                    pack.setGlobalContextRequirement(gcr);
                    break;
                case "key":
                    // Key patterns and use expressions are read with no local variables in scope.
                    localBindings.Clear();
                    Pattern match = (Pattern)getFirstChildExpression(e);
                    Expression use = getSecondChildExpression(e);
                    ExpressionTool.setDeepRetainedStaticContext(match, new RetainedStaticContext(env));
                    ExpressionTool.setDeepRetainedStaticContext(use, new RetainedStaticContext(env));
                    StructuredQName keyName = getQNameAttribute(e, "name");
                    string coll = e.getAttributeValue(NamespaceUri.NULL, "coll");
                    // coll is null when the attribute is absent, and it is passed to getCollation
                    // as it is.
                    KeyDefinition kd = new KeyDefinition(new SymbolicName(StandardNames.XSL_KEY, keyName), match, use, coll, config.getCollation(coll));
                    string flags = e.getAttributeValue(NamespaceUri.NULL, "flags") ?? "";
                    // Flag c makes the key composite and r makes it a range key; u is passed to
                    // the key manager.
                    kd.setComposite(flags.Contains('c'));
                    kd.setRangeKey(flags.Contains('r'));
                    kd.setPackageData(pack);
                    kd.setStackFrameMap(new SlotManager(getIntegerAttribute(e, "slots")));
                    pack.getKeyManager().addKeyDefinition(keyName, kd, flags.Contains('u'), config);
                    break;
                case "output":
                    Saxon.Ejava.util.Properties props = pack.obtainNamedOutputProperties(getQNameAttribute(e, "name"));
                    foreach (NodeInfo p in childElements(e))
                    {
                        string name = p.getAttributeValue(NamespaceUri.NULL, "name"), value = p.getAttributeValue(NamespaceUri.NULL, "value");
                        // A name "Q{u}m" is stored as "{u}m", and in use-character-maps every "Q{"
                        // becomes "{", giving the braced form of the names.
                        props.setProperty(name.StartsWith("Q{") ? name.Substring(1) : name, name == "use-character-maps" ? value.Replace("Q{", "{") : value);
                    }
                    break;
                case "charMap":
                    z.IntHashMap<string> map = new z.IntHashMap<string>();
                    foreach (NodeInfo m in childElements(e))
                    {
                        // Each child maps the code point in c to the replacement string in s.
                        map.put(getIntegerAttribute(m, "c"), m.getAttributeValue(NamespaceUri.NULL, "s"));
                    }
                    StructuredQName mapName = getQNameAttribute(e, "name");
                    pack.getCharacterMapIndex().putCharacterMap(mapName, new serialize.CharacterMap(mapName, map));
                    break;
                case "strip":
                    // p equal to "1" is the only true value, and prio is parsed with the invariant
                    // culture.
                    pack.addStripperRule(makeQNameTest(e.getAttributeValue(NamespaceUri.NULL, "test")), e.getAttributeValue(NamespaceUri.NULL, "p") == "1",
                        getIntegerAttribute(e, "prec"), double.Parse(e.getAttributeValue(NamespaceUri.NULL, "prio"), global::System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "decimalFormat":
                    StructuredQName dfName = getQNameAttribute(e, "name");
                    // A decimal format without a name is the default one.
                    DecimalSymbols symbols = dfName == null ? pack.getDecimalFormatManager().getDefaultDecimalFormat()
                        : pack.getDecimalFormatManager().obtainNamedDecimalFormat(dfName);
                    foreach (AttributeInfo att in e.attributes())
                    {
                        // Every attribute but name names a symbol and gives its value.
                        if (att.getNodeName().getLocalPart() != "name")
                        {
                            symbols.setSymbol(att.getNodeName().getLocalPart(), att.getValue(), 0);
                        }
                    }
                    break;
                default:
                    throw new XPathException("Unknown element " + Err.wrap(e.getLocalPart()) + " in exported package", "SXPK0002");
            }
        }

        /// <summary>The name test written (as *, *:local, Q{uri}*, Q{uri}local or local) in a whitespace rule.</summary>
        private pattern.qname.QNameTest makeQNameTest(string test)
        {
            if (test == "*")
            {
                return pattern.qname.AnyQNameTest.getInstance();
            }
            if (test.StartsWith("*:"))
            {
                return new pattern.qname.LocalQNameTest(test.Substring(2));
            }
            // Substring drops the "Q{" and the "}*". For example, "Q{u}*" has length 5 and gives
            // Substring(2, 1), which is "u".
            if (test.StartsWith("Q{") && test.EndsWith("}*"))
            {
                return new pattern.qname.NamespaceQNameTest(NamespaceUri.of(test.Substring(2, test.Length - 4)));
            }
            // Anything else names a single element, as an EQName or a plain local name.
            return new pattern.qname.SpecificQNameTest(StructuredQName.fromEQName40(test), config.getNamePool());
        }

        /// <summary>The sequence type written in an attribute (in exported form); item()* if the attribute is absent.</summary>
        public SequenceType getSequenceTypeAttribute(NodeInfo element, string name)
        {
            string value = element.getAttributeValue(NamespaceUri.NULL, name);
            // Types are parsed against env, where the xs and fn prefixes are bound.
            return value == null ? SequenceType.ANY_SEQUENCE : config.newExpressionParser("XP", false, env).parseSequenceType(value, env);
        }

        /// <summary>The user function named (with its arity) by the attributes of an element.</summary>
        private UserFunction getUserFunction(NodeInfo e) => (UserFunction)getActor(new SymbolicName.F(getQNameAttribute(e, "name"), getIntegerAttribute(e, "arity")));

        /// <summary>The atomic type named (by EQName) in an attribute.</summary>
        public AtomicType getAtomicTypeAttribute(NodeInfo element, string name) => (AtomicType)getSequenceTypeAttribute(element, name).getPrimaryType();

        /// <summary>The node test written as an item type in an attribute.</summary>
        public pattern.nodetest.NodeTest getNodeTestAttribute(NodeInfo element, string name) =>
            (pattern.nodetest.NodeTest)getSequenceTypeAttribute(element, name).getPrimaryType();

        /// <summary>The local variable of this name innermost in scope where the code being read is.</summary>
        public LocalBinding getLocalBinding(StructuredQName name) =>
            localBindings.FindLast(b => b.getVariableQName().Equals(name)) ?? throw new XPathException("Unbound local variable $" + name.getEQName() + " in exported package", "SXPK0002");

        /// <summary>The expression of the nth child element of an assignation, read with its variable in scope (for the action).</summary>
        private Expression readAssignation(Assignation a, NodeInfo element)
        {
            a.setVariableQName(getQNameAttribute(element, "var"));
            a.setSlotNumber(getIntegerAttribute(element, "slot"));
            a.setRequiredType(SequenceType.ANY_SEQUENCE);
            // The sequence is read before the variable is added, so it cannot see the variable.
            a.setSequence(getFirstChildExpression(element));
            // Added last, so the search from the end in getLocalBinding finds this variable before
            // any outer one of the same name.
            localBindings.Add(a);
            a.setAction(getSecondChildExpression(element));
            // Removed once the action is read: the variable is in scope in the action only.
            localBindings.RemoveAt(localBindings.Count - 1);
            return a;
        }

        /// <summary>The actor of the package with this symbolic name.</summary>
        public Actor getActor(SymbolicName name) =>
            actors.TryGetValue(name, out Actor a) ? a : throw new XPathException("No component " + name + " in exported package", "SXPK0002");

        private List<Expression> childExpressions(NodeInfo element) =>
            childElements(element).Where(child => child.getLocalPart() != "withParam").Select(loadExpression).ToList();

        private (WithParam[] actual, WithParam[] tunnel) readParameters(Expression parent, NodeInfo element)
        {
            List<WithParam> actual = new List<WithParam>(), tunnel = new List<WithParam>();
            foreach (NodeInfo child in childElements(element))
            {
                if (child.getLocalPart() == "withParam")
                {
                    string flags = child.getAttributeValue(NamespaceUri.NULL, "flags") ?? "";
                    // Flag t puts the parameter in the tunnel list, and flag c marks it as already
                    // type-checked.
                    WithParam w = new WithParam(getQNameAttribute(child, "name"), getFirstChildExpression(child), flags.Contains('t'));
                    w.setSlotNumber(getIntegerAttribute(child, "slot"));
                    w.setRequiredType(getSequenceTypeAttribute(child, "as"));
                    w.setTypeChecked(flags.Contains('c'));
                    (flags.Contains('t') ? tunnel : actual).Add(w);
                }
            }
            return (actual.ToArray(), tunnel.ToArray());
        }

        /// <summary>The node constructor, with the validation and the type (by name, from the package's schema) written with it.</summary>
        private Expression withValidation(ParentNodeConstructor creator, NodeInfo e)
        {
            StructuredQName type = getQNameAttribute(e, "type");
            // The type is looked up by name in the schema of the package being read; with no type
            // attribute, there is none.
            creator.setValidationAction(getIntegerAttribute(e, "validation"), type == null ? null : getSchema().getSchemaType(type));
            return creator;
        }

        /// <summary>
        /// An absent flags attribute reads as empty, so every flag test on it is false.
        /// </summary>
        private static string flags(NodeInfo element) => element.getAttributeValue(NamespaceUri.NULL, "flags") ?? "";

        static PackageLoaderHE()
        {
            // These readers take the first child, the op attribute and the second child. The
            // range, and, and or readers ignore the operator.
            ExpressionLoader binary(Func<Expression, OperatorSymbol, Expression, Expression> make) => (l, e) =>
                make(l.getFirstChildExpression(e), getOperator(e.getAttributeValue(NamespaceUri.NULL, "op")), l.getSecondChildExpression(e));
            eMap["str"] = (l, e) => new StringLiteral(e.getAttributeValue(NamespaceUri.NULL, "val"));
            eMap["atomic"] = (l, e) => Literal.makeLiteral(l.makeAtomicValue(e));
            eMap["literal"] = (l, e) =>
            {
                List<Item> items = new List<Item>();
                foreach (NodeInfo a in childElements(e))
                {
                    Expression x = l.loadExpression(a);
                    // A function reference child adds the function itself. Any other child must
                    // read as a literal, whose items are appended, so the result is the flattened
                    // sequence.
                    items.AddRange(x is functions.UserFunctionReference ? new Item[] { l.getUserFunction(a) } : ((Literal)x).getGroundedValue().asIterable());
                }
                return Literal.makeLiteral(SequenceExtent.makeSequenceExtent(items));
            };
            eMap["mapItem"] = (l, e) =>
            {
                List<Expression> parts = l.childExpressions(e);
                // The map follows the language version of the package being read: 40 or higher
                // gives 40, anything else 31.
                ma.map.MapItem map = new ma.map.EmptyMap(l.packStack.Peek().getHostLanguageVersion() >= 40 ? 40 : 31);
                // Children alternate key and value. With five children, pairs 0-1 and 2-3 are read
                // and child 4 is left out.
                for (int i = 0; i + 1 < parts.Count; i += 2)
                {
                    map = map.put((AtomicValue)((Literal)parts[i]).getGroundedValue(), ((Literal)parts[i + 1]).getGroundedValue());
                }
                return Literal.makeLiteral(map);
            };
            eMap["arrayItem"] = (l, e) => Literal.makeLiteral(new ma.arrays.SimpleArrayItem(l.childExpressions(e).ConvertAll(m => ((Literal)m).getGroundedValue())));
            eMap["fnRef"] = (l, e) => Literal.makeLiteral((GroundedValue)(l.functionLibrary.getFunctionItem(
                new SymbolicName.F(l.getQNameAttribute(e, "name"), l.getIntegerAttribute(e, "arity")), l.env)
                ?? throw new XPathException("Unknown function " + e.getAttributeValue(NamespaceUri.NULL, "name") + " in exported package", "SXPK0002")));
            eMap["ufRef"] = (l, e) => new functions.UserFunctionReference(l.getUserFunction(e));
            eMap["fnCoercer"] = (l, e) => new FunctionSequenceCoercer(l.getFirstChildExpression(e), (SpecificFunctionType)l.getSequenceTypeAttribute(e, "as").getPrimaryType(),
                () => new RoleDiagnostic(RoleDiagnostic.TYPE_OP, "exported expression", 0));
            eMap["dynamicCall"] = (l, e) =>
            {
                List<Expression> c = l.childExpressions(e);
                // The first child is the function; the rest are its arguments.
                return new DynamicFunctionCall(c[0], c.GetRange(1, c.Count - 1).ToArray());
            };
            eMap["partialApply"] = (l, e) =>
            {
                List<Expression> c = new List<Expression>();
                foreach (NodeInfo a in childElements(e))
                {
                    // A placeholder leaves a null in the argument list, marking the place left
                    // open.
                    c.Add(a.getLocalPart() == "placeholder" ? null : l.loadExpression(a));
                }
                return new functions.hof.PartialApply(c[0], c.GetRange(1, c.Count - 1).ToArray());
            };
            eMap["inlineFn"] = (l, e) =>
            {
                NodeInfo f = childElements(e).FirstOrDefault();
                UserFunction fn = (UserFunction)l.makeActor(f, l.packStack.Peek());
                // readActor clears the local bindings, so those of the enclosing code are saved
                // here and put back before the captured values are read.
                List<LocalBinding> outer = new List<LocalBinding>(l.localBindings);
                l.readActor(f, fn);
                l.localBindings.Clear();
                l.localBindings.AddRange(outer);
                List<Expression> captured = new List<Expression>();
                foreach (NodeInfo c in childElements(e))
                {
                    // Every child but the function element is a captured value, read with the
                    // outer bindings in scope.
                    if (!c.Equals(f))
                    {
                        captured.Add(l.loadExpression(c));
                    }
                }
                return new InlineFunction(fn, captured.ToArray());
            };
            eMap["useAS"] = (l, e) =>
            {
                StructuredQName name = l.getQNameAttribute(e, "name");
                return new UseAttributeSet(name, (AttributeSet)l.getActor(new SymbolicName(StandardNames.XSL_ATTRIBUTE_SET, name)));
            };
            // The constructor takes the second child first.
            eMap["namespace"] = (l, e) => new NamespaceConstructor(l.getSecondChildExpression(e), l.getFirstChildExpression(e));
            eMap["analyzeString"] = (l, e) =>
            {
                List<Expression> c = l.childExpressions(e);
                // The five children are taken in fixed order, so all five must be present.
                return new expr.instruct.AnalyzeString(c[0], c[1], c[2], c[3], c[4]);
            };
            eMap["wherePopulated"] = (l, e) => new WherePopulated(l.getFirstChildExpression(e));
            eMap["onEmpty"] = (l, e) => new OnEmptyExpr(l.getFirstChildExpression(e));
            eMap["onNonEmpty"] = (l, e) => new OnNonEmptyExpr(l.getFirstChildExpression(e));
            eMap["condSeq"] = (l, e) => new ConditionalBlock(l.childExpressions(e).ToArray());
            eMap["map"] = (l, e) =>
            {
                List<Expression> parts = l.childExpressions(e);
                // Children alternate key and value; an odd last child is dropped by the integer
                // division.
                Expression[] keys = new Expression[parts.Count / 2], values = new Expression[parts.Count / 2];
                for (int i = 0; i < keys.Length; i++)
                {
                    keys[i] = parts[2 * i];
                    values[i] = parts[2 * i + 1];
                }
                return new ma.map.MapConstructor(keys, values);
            };
            eMap["arrayBlock"] = (l, e) => new ma.arrays.SquareArrayConstructor(l.childExpressions(e));
            eMap["curlyArray"] = (l, e) => new ma.arrays.CurlyArrayConstructor(l.getFirstChildExpression(e));
            eMap["lookup"] = (l, e) => new LookupExpression(l.getFirstChildExpression(e), l.getSecondChildExpression(e));
            eMap["lookupAll"] = (l, e) => new LookupAllExpression(l.getFirstChildExpression(e));
            eMap["dot"] = (l, e) => new ContextItemExpression();
            eMap["root"] = (l, e) => new RootExpression();
            eMap["axisStep"] = (l, e) => new AxisExpression(AxisInfo.getAxisNumber(e.getAttributeValue(NamespaceUri.NULL, "ax")), l.getNodeTestAttribute(e, "nt"));
            eMap["pathExpression"] = (l, e) => new SlashExpression(l.getFirstChildExpression(e), l.getSecondChildExpression(e));
            eMap["filter"] = (l, e) => new FilterExpression(l.getFirstChildExpression(e), l.getSecondChildExpression(e));
            eMap["docOrder"] = (l, e) => new DocumentSorter(l.getFirstChildExpression(e));
            eMap["data"] = (l, e) => new Atomizer(l.getFirstChildExpression(e), null);
            eMap["varRef"] = (l, e) => new LocalVariableReference(l.getLocalBinding(l.getQNameAttribute(e, "name")));
            eMap["gVarRef"] = (l, e) =>
            {
                StructuredQName name = l.getQNameAttribute(e, "name");
                // Looked up first as a variable, then as a parameter; getActor throws if it is
                // neither.
                GlobalVariable v = (GlobalVariable)(l.actors.TryGetValue(new SymbolicName(StandardNames.XSL_VARIABLE, name), out Actor a) ? a
                    : l.getActor(new SymbolicName(StandardNames.XSL_PARAM, name)));
                return new GlobalVariableReference(v);
            };
            eMap["let"] = (l, e) => l.readAssignation(new LetExpression(), e);
            eMap["for"] = (l, e) => l.readAssignation(new ForExpression(), e);
            eMap["some"] = (l, e) => l.readAssignation(new QuantifiedExpression(), e);
            eMap["every"] = (l, e) =>
            {
                QuantifiedExpression q = new QuantifiedExpression();
                // The some reader leaves the operator as constructed, while this reader sets it to
                // every.
                q.setOperator(QuantifiedExpression.Qualifier.EVERY);
                return l.readAssignation(q, e);
            };
            eMap["sequence"] = (l, e) => new Block(l.childExpressions(e).ToArray());
            eMap["choose"] = (l, e) =>
            {
                List<Expression> parts = l.childExpressions(e);
                // Children alternate condition and action.
                Expression[] conditions = new Expression[parts.Count / 2], actions = new Expression[parts.Count / 2];
                for (int i = 0; i < conditions.Length; i++)
                {
                    conditions[i] = parts[2 * i];
                    actions[i] = parts[2 * i + 1];
                }
                return new Choose(conditions, actions);
            };
            eMap["sysFuncCall"] = (l, e) =>
            {
                Expression[] args = l.childExpressions(e).ToArray();
                StructuredQName name = l.getQNameAttribute(e, "name");
                // Looked up by name and by the number of arguments read; anything that is not a
                // system function is an error.
                SystemFunction f = l.functionLibrary.getFunctionItem(new SymbolicName.F(name, args.Length), l.env) as SystemFunction
                    ?? throw new XPathException("Unknown function " + name.getEQName() + "#" + args.Length + " in exported package", "SXPK0002");
                // The call keeps the static context in force where it was read.
                f.setRetainedStaticContext(l.getRetainedStaticContext());
                return f.makeFunctionCall(args);
            };
            eMap["ufCall"] = (l, e) =>
            {
                UserFunctionCall call = new UserFunctionCall();
                call.setArguments(l.childExpressions(e).ToArray());
                call.setFunctionName(l.getQNameAttribute(e, "name"));
                // Bound by name and by the number of arguments read, against the actors made in
                // the first pass.
                call.setFunction((UserFunction)l.getActor(new SymbolicName.F(call.getFunctionName(), call.getArity())));
                return call;
            };
            eMap["arithmetic"] = binary((a, op, b) => new ArithmeticExpression(a, op, b));
            eMap["valueComparison"] = binary((a, op, b) => new ValueComparison(a, op, b));
            // eMap keys are matched case-sensitively, so this key must keep its capital letter.
            eMap["GeneralComparison"] = binary((a, op, b) => new GeneralComparison20(a, op, b));
            eMap["range"] = binary((a, op, b) => new RangeExpression(a, b));
            eMap["and"] = binary((a, op, b) => new AndExpression(a, b));
            eMap["or"] = binary((a, op, b) => new OrExpression(a, b));
            foreach (string venn in new[] { "union", "intersect", "except" })
            {
                // One reader serves all three names; the op attribute tells union, intersect and
                // except apart.
                eMap[venn] = binary((a, op, b) => new VennExpression(a, op, b));
            }
            eMap["CheckCardinality"] = (l, e) => CardinalityChecker.makeCardinalityChecker(l.getFirstChildExpression(e), l.getIntegerAttribute(e, "card"),
                () => new RoleDiagnostic(RoleDiagnostic.TYPE_OP, "exported expression", 0));
            eMap["treatAs"] = (l, e) => new ItemChecker(l.getFirstChildExpression(e), l.getSequenceTypeAttribute(e, "as").getPrimaryType(),
                () => new RoleDiagnostic(RoleDiagnostic.TYPE_OP, "exported expression", 0));
            eMap["coerce"] = (l, e) => l.config.getTypeChecker(false).staticTypeCheck(l.getFirstChildExpression(e), l.getSequenceTypeAttribute(e, "as"),
                () => new RoleDiagnostic(RoleDiagnostic.TYPE_OP, "exported expression", 0), ExpressionVisitor.make(l.env));
            // Flag d is the disable-escaping argument, and flag e is the third argument.
            eMap["valueOf"] = (l, e) => new ValueOf(l.getFirstChildExpression(e), flags(e).Contains('d'), flags(e).Contains('e'));
            eMap["elem"] = (l, e) =>
            {
                StructuredQName name = l.getQNameAttribute(e, "name");
                // A missing prefix means none, and a missing nsmap means the empty map; flag i is
                // passed on.
                return l.withValidation(new FixedElement(new FingerprintedQName(e.getAttributeValue(NamespaceUri.NULL, "prefix") ?? "", name.getNamespaceUri(), name.getLocalPart()),
                    fromExportedNamespaces(e.getAttributeValue(NamespaceUri.NULL, "nsmap") ?? ""), flags(e).Contains('i'), l.getFirstChildExpression(e)), e);
            };
            eMap["att"] = (l, e) =>
            {
                StructuredQName name = l.getQNameAttribute(e, "name");
                return new FixedAttribute(new FingerprintedQName(e.getAttributeValue(NamespaceUri.NULL, "prefix") ?? "", name.getNamespaceUri(), name.getLocalPart()),
                    l.getFirstChildExpression(e));
            };
            // A child with role threads makes the optimizer build a multithreaded form; otherwise
            // this is a plain ForEach.
            eMap["forEach"] = (l, e) => l.getExpressionWithRole(e, "threads") is Expression threads
                ? l.config.obtainOptimizer().generateMultithreadedInstruction(new ForEach(l.getFirstChildExpression(e), l.getSecondChildExpression(e), false, threads))
                : new ForEach(l.getFirstChildExpression(e), l.getSecondChildExpression(e));
            eMap["applyTemplates"] = (l, e) =>
            {
                StructuredQName mode = l.getQNameAttribute(e, "mode");
                ApplyTemplates at = new ApplyTemplates(l.getFirstChildExpression(e), flags(e).Contains('c'), flags(e).Contains('t'),
                    l.packStack.Peek().getRuleManager().obtainMode(mode, true));
                (WithParam[] actual, WithParam[] tunnel) = l.readParameters(at, e);
                at.setActualParams(actual);
                at.setTunnelParams(tunnel);
                return at;
            };
            eMap["callTemplate"] = (l, e) =>
            {
                CallTemplate ct = new CallTemplate((NamedTemplate)l.getActor(new SymbolicName(StandardNames.XSL_TEMPLATE, l.getQNameAttribute(e, "name"))),
                    flags(e).Contains('t'));
                (WithParam[] actual, WithParam[] tunnel) = l.readParameters(ct, e);
                ct.setActualParameters(actual, tunnel);
                return ct;
            };
            eMap["param"] = (l, e) =>
            {
                LocalParam p = new LocalParam();
                p.setVariableQName(l.getQNameAttribute(e, "name"));
                p.setSlotNumber(l.getIntegerAttribute(e, "slot"));
                p.setRequiredType(l.getSequenceTypeAttribute(e, "as"));
                p.setTunnel(flags(e).Contains('t'));
                p.setRequiredParam(flags(e).Contains('r'));
                Expression select = l.getFirstChildExpression(e);
                if (select != null)
                {
                    p.setSelectExpression(select);
                }
                // The parameter is left in scope, not removed, so later instructions of the same
                // body can refer to it.
                l.localBindings.Add(p);
                return p;
            };
            eMap["sort"] = (l, e) => new SortExpression(l.getFirstChildExpression(e), (SortKeyDefinitionList)l.getSecondChildExpression(e));
            eMap["sortKeys"] = (l, e) => new SortKeyDefinitionList(l.childExpressions(e).ConvertAll(k => (SortKeyDefinition)k).ToArray());
            eMap["sortKey"] = (l, e) =>
            {
                SortKeyDefinition key = new SortKeyDefinition(l.getFirstChildExpression(e));
                // Empty values sort least unless flag g is set.
                key.setEmptyLeast(!flags(e).Contains('g'));
                foreach (NodeInfo a in childElements(e))
                {
                    // The first child is the key. Children with a role attribute set the attribute
                    // of that name on the key.
                    if (a.getAttributeValue(NamespaceUri.NULL, "role") is string role)
                    {
                        key.setAttribute(role, l.loadExpression(a));
                    }
                }
                return key;
            };
            eMap["comment"] = (l, e) => new Comment(l.getFirstChildExpression(e));
            eMap["procInst"] = (l, e) => new ProcessingInstruction(l.getExpressionWithRole(e, "name"), l.getExpressionWithRole(e, "select"));
            eMap["copyOf"] = (l, e) => new CopyOf(l.getFirstChildExpression(e), flags(e).Contains('c'), l.getIntegerAttribute(e, "validation"), null, flags(e).Contains('d'));
            eMap["copy"] = (l, e) => l.withValidation(new Copy(l.getExpressionWithRole(e, "select"), flags(e).Contains('c'), flags(e).Contains('i'), l.getExpressionWithRole(e, "content")), e);
            eMap["compElem"] = (l, e) => l.withValidation(new ComputedElement(l.getExpressionWithRole(e, "name"), l.getExpressionWithRole(e, "namespace"), flags(e).Contains('i'),
                l.getExpressionWithRole(e, "content")), e);
            eMap["compAtt"] = (l, e) => new ComputedAttribute(l.getExpressionWithRole(e, "name"), l.getExpressionWithRole(e, "namespace"), l.getExpressionWithRole(e, "select"));
            eMap["minus"] = (l, e) => new NegateExpression(l.getFirstChildExpression(e));
            eMap["cast"] = (l, e) => new CastExpression(l.getFirstChildExpression(e), l.getAtomicTypeAttribute(e, "as"), flags(e).Contains('e'));
            eMap["castable"] = (l, e) => new CastableExpression(l.getFirstChildExpression(e), l.getAtomicTypeAttribute(e, "as"), flags(e).Contains('e'));
            eMap["instance"] = (l, e) => new InstanceOfExpression(l.getFirstChildExpression(e), l.getSequenceTypeAttribute(e, "of"));
            eMap["message"] = (l, e) => new MessageInstr(l.getExpressionWithRole(e, "select"), l.getExpressionWithRole(e, "terminate"), l.getExpressionWithRole(e, "error"));
            eMap["iterate"] = (l, e) =>
            {
                Expression select = l.getExpressionWithRole(e, "select"), init = l.getExpressionWithRole(e, "init");
                return new IterateInstr(select, init, l.getExpressionWithRole(e, "action"), l.getExpressionWithRole(e, "completion"));
            };
            eMap["nextIteration"] = (l, e) =>
            {
                NextIteration n = new NextIteration();
                // Only the non-tunnel parameters are kept.
                n.setParameters(l.readParameters(n, e).actual);
                return n;
            };
            eMap["forEachGroup"] = (l, e) =>
            {
                string coll = e.getAttributeValue(NamespaceUri.NULL, "coll");
                ForEachGroup g = new ForEachGroup(l.getExpressionWithRole(e, "select"), l.getExpressionWithRole(e, "action"), l.getIntegerAttribute(e, "algorithm"),
                    l.getExpressionWithRole(e, "key"), coll == null ? null : l.config.getCollation(coll), l.getExpressionWithRole(e, "collation"));
                g.setComposite(flags(e).Contains('c'));
                // The sort keys are optional.
                if (l.getExpressionWithRole(e, "sortKeys") is SortKeyDefinitionList keys)
                {
                    g.setSortKeyDefinitions(keys);
                }
                return g;
            };
            eMap["currentGroup"] = (l, e) => new CurrentGroupCall();
            eMap["currentGroupingKey"] = (l, e) => new CurrentGroupingKeyCall();
            eMap["errorInfo"] = (l, e) => new DynamicErrorInfo(e.getAttributeValue(NamespaceUri.NULL, "field"));
            eMap["try"] = (l, e) =>
            {
                TryCatch t = new TryCatch(l.getFirstChildExpression(e));
                foreach (NodeInfo c in childElements(e))
                {
                    if (c.getLocalPart() == "catch")
                    {
                        // The errors attribute uses the same name-test forms as whitespace rules.
                        t.addCatchExpression(l.makeQNameTest(c.getAttributeValue(NamespaceUri.NULL, "errors")), l.getFirstChildExpression(c));
                    }
                }
                return t;
            };
            eMap["numSeqFormat"] = (l, e) => new NumberSequenceFormatter(l.getExpressionWithRole(e, "value"), l.getExpressionWithRole(e, "format"),
                l.getExpressionWithRole(e, "groupSize"), l.getExpressionWithRole(e, "groupSeparator"), l.getExpressionWithRole(e, "letterValue"), l.getExpressionWithRole(e, "ordinal"),
                l.getExpressionWithRole(e, "lang"));
            foreach (string name in new[] { "applyImports", "nextMatch" })
            {
                eMap[name] = (l, e) =>
                {
                    // One reader serves both names; the element name picks the class.
                    ApplyImports a = e.getLocalPart() == "nextMatch" ? new NextMatch() : new ApplyImports();
                    (WithParam[] actual, WithParam[] tunnel) = l.readParameters(a, e);
                    a.setActualParams(actual);
                    a.setTunnelParams(tunnel);
                    return a;
                };
            }
            eMap["nodeNum"] = (l, e) => new NumberInstruction(l.getExpressionWithRole(e, "select"), l.getIntegerAttribute(e, "level"),
                (Pattern)l.getExpressionWithRole(e, "count"), (Pattern)l.getExpressionWithRole(e, "from"), l.getExpressionWithRole(e, "startAt"));
            eMap["doc"] = (l, e) => l.withValidation(new DocumentInstr(flags(e).Contains('t'), l.getExpressionWithRole(e, "content")), e);
            eMap["resultDoc"] = (l, e) =>
            {
                Saxon.Ejava.util.Properties props = new Saxon.Ejava.util.Properties();
                foreach (NodeInfo p in childElements(e))
                {
                    if (p.getLocalPart() == "property")
                    {
                        props.setProperty(p.getAttributeValue(NamespaceUri.NULL, "name"), p.getAttributeValue(NamespaceUri.NULL, "value"));
                    }
                }
                return new ResultDocument(l.getExpressionWithRole(e, "href"), l.getExpressionWithRole(e, "content"),
                    new serialize.SerializationProperties(props, l.packStack.Peek().getCharacterMapIndex()));
            };
            eMap["break"] = (l, e) => new BreakInstr(l.getFirstChildExpression(e));
            eMap["fork"] = (l, e) => new Fork(l.childExpressions(e).ToArray());
            eMap["evaluate"] = (l, e) =>
            {
                EvaluateInstr ev = new EvaluateInstr(l.getExpressionWithRole(e, "xpath"), l.getSequenceTypeAttribute(e, "as"), l.getExpressionWithRole(e, "cxt"),
                    l.getExpressionWithRole(e, "baseUri"), l.getExpressionWithRole(e, "nsCxt"), l.getExpressionWithRole(e, "wp"), l.getExpressionWithRole(e, "sa"), l.functionLibrary);
                // Only the non-tunnel parameters are kept.
                ev.setActualParameters(l.readParameters(ev, e).actual);
                return ev;
            };
            eMap["sourceDoc"] = (l, e) =>
            {
                SourceDocument inst = new SourceDocument(l.getExpressionWithRole(e, "href"), l.getExpressionWithRole(e, "body"), l.config.getParseOptions()
                    .withSchemaValidationMode(l.getIntegerAttribute(e, "validation")).withDTDValidationMode(l.getIntegerAttribute(e, "dtd")));
                // The accumulators are bound once the package has been read.
                processAccumulatorList(l, inst, e.getAttributeValue(NamespaceUri.NULL, "useAcc"));
                return inst;
            };
            eMap["atomizeSingleton"] = (l, e) => new SingletonAtomizer(l.getFirstChildExpression(e), null, flags(e).Contains('e'));
            eMap["compareToInt"] = (l, e) => new CompareToIntegerConstant(l.getFirstChildExpression(e), getOperator(e.getAttributeValue(NamespaceUri.NULL, "op")),
                long.Parse(e.getAttributeValue(NamespaceUri.NULL, "val"), global::System.Globalization.CultureInfo.InvariantCulture));
            eMap["compareToString"] = (l, e) => new CompareToStringConstant(l.getFirstChildExpression(e), getOperator(e.getAttributeValue(NamespaceUri.NULL, "op")),
                str.StringView.of(e.getAttributeValue(NamespaceUri.NULL, "val")));
            eMap["convert"] = (l, e) => new AtomicSequenceConverter(l.getFirstChildExpression(e), l.getAtomicTypeAttribute(e, "to"));
            eMap["convertUntyped"] = (l, e) => new UntypedSequenceConverter(l.getFirstChildExpression(e), l.getAtomicTypeAttribute(e, "to"));
            eMap["supplied"] = (l, e) => new SuppliedParameterReference(l.getIntegerAttribute(e, "slot"));
            eMap["first"] = (l, e) => FirstItemExpression.makeFirstItemExpression(l.getFirstChildExpression(e));
            eMap["lastOf"] = (l, e) => new LastItemExpression(l.getFirstChildExpression(e));
            eMap["tail"] = (l, e) => new TailExpression(l.getFirstChildExpression(e), l.getIntegerAttribute(e, "start"));
            eMap["subscript"] = (l, e) => new SubscriptExpression(l.getFirstChildExpression(e), l.getSecondChildExpression(e));
            eMap["nodeComparison"] = binary((a, op, b) => new IdentityComparison(a, op, b));
            eMap["homCheck"] = (l, e) => new HomogeneityChecker(l.getFirstChildExpression(e));
            eMap["emptyTextNodeRemover"] = (l, e) => new EmptyTextNodeRemover(l.getFirstChildExpression(e));
            eMap["mergeAdj"] = (l, e) => new AdjacentTextNodeMerger(l.getFirstChildExpression(e));
            eMap["consume"] = (l, e) => new ConsumingOperand(l.getFirstChildExpression(e));
            eMap["conditionalSort"] = (l, e) => new ConditionalSorter(l.getFirstChildExpression(e), (DocumentSorter)l.getSecondChildExpression(e));
            eMap["gnodeConverter"] = (l, e) => new type.coercion.GNodeSequenceConverter(l.getFirstChildExpression(e), () => new RoleDiagnostic(RoleDiagnostic.TYPE_OP, "exported expression", 0));
            eMap["defaultedArgument"] = (l, e) => new DefaultedArgumentExpression(l.getFirstChildExpression(e));
            eMap["trace"] = (l, e) => new trace.TraceExpression(l.getFirstChildExpression(e));
            eMap["error"] = (l, e) =>
            {
                StructuredQName code = l.getQNameAttribute(e, "code");
                // A missing message gives an empty message, and a missing code gives XPST0000.
                // Only the local part of the code is kept.
                return new ErrorExpression(new XmlProcessingIncident(e.getAttributeValue(NamespaceUri.NULL, "message") ?? "", code?.getLocalPart() ?? "XPST0000"));
            };
            eMap["p.nodeTest"] = (l, e) => new NodeTestPattern(l.getNodeTestAttribute(e, "test"));
            eMap["p.withPredicate"] = (l, e) => new BasePatternWithPredicate((Pattern)l.getFirstChildExpression(e), l.getSecondChildExpression(e));
            eMap["p.withUpper"] = (l, e) => new AncestorQualifiedPattern((Pattern)l.getFirstChildExpression(e), (Pattern)l.getSecondChildExpression(e),
                AxisInfo.getAxisNumber(e.getAttributeValue(NamespaceUri.NULL, "axis")));
            eMap["p.itemType"] = (l, e) => new ItemTypePattern(l.getSequenceTypeAttribute(e, "type").getPrimaryType());
            eMap["p.nodeSet"] = (l, e) => new NodeSetPattern(l.getFirstChildExpression(e));
            eMap["p.simPos"] = (l, e) => new SimplePositionalPattern(l.getNodeTestAttribute(e, "test"), l.getIntegerAttribute(e, "pos"));
            eMap["p.anchor"] = (l, e) => AnchorPattern.getInstance();
            eMap["p.venn"] = (l, e) =>
            {
                Pattern a = (Pattern)l.getFirstChildExpression(e), b = (Pattern)l.getSecondChildExpression(e);
                switch (e.getAttributeValue(NamespaceUri.NULL, "op"))
                {
                    case "union": return new UnionPattern(a, b);
                    case "intersect": return new IntersectPattern(a, b);
                    // Any op other than union or intersect, an absent one included, gives an
                    // except pattern.
                    default: return new ExceptPattern(a, b);
                }
            };
        }

        /// <summary>The atomic value of an exported atomic element (its value, and its type as an EQName).</summary>
        private AtomicValue makeAtomicValue(NodeInfo e)
        {
            StructuredQName type = getQNameAttribute(e, "type");
            // Only built-in atomic types are known; any other type stops the load.
            BuiltInAtomicType t = BuiltInAtomicType.getSchemaType(StandardNames.getFingerprint(type.getNamespaceUri(), type.getLocalPart()))
                ?? throw new XPathException("Unknown type " + type.getEQName() + " in exported package", "SXPK0002");
            // The value is converted from its string form using the configuration's conversion
            // rules.
            return t.getStringConverter(config.getConversionRules()).convertString(str.StringView.of(e.getAttributeValue(NamespaceUri.NULL, "val"))).asAtomic();
        }

        public Configuration getConfiguration() => config;

        /// <summary>The packages being read, the innermost (currently read) on top.</summary>
        public Stack<StylesheetPackage> getPackStack() => packStack;

        public StylesheetPackage getTopLevelPackage() => topLevelPackage;

        public void addCompletionAction(Action action)
        {
            completionActions.Add(action);
        }

        /// <summary>Run the completion actions queued while reading, in order.</summary>
        public void runCompletionActions()
        {
            // An action must not queue another, since adding to the list while it is being
            // enumerated throws.
            foreach (Action a in completionActions)
            {
                a();
            }
            // Cleared so that actions already run are not run again by a later call.
            completionActions.Clear();
        }

        /// <summary>The package uses a feature of the professional edition: it loads only where that is licensed.</summary>
        public void needsPELicense(string feature)
        {
            config.checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, feature, -1);
        }

        /// <summary>The package uses a feature of the enterprise edition: it loads only where that is licensed.</summary>
        public void needsEELicense(string feature)
        {
            config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT, feature, -1);
        }

        /// <summary>The schema of the package being read.</summary>
        public virtual Schema getSchema() => packStack.Peek().getImportedSchema();

        /// <summary>The expression an exported element stands for, rebuilt by the reader registered for its name.</summary>
        public Expression loadExpression(NodeInfo element)
        {
            if (!eMap.TryGetValue(element.getLocalPart(), out ExpressionLoader reader))
            {
                // Every element of exported code must have a reader in eMap.
                throw new XPathException("Unknown element " + Err.wrap(element.getLocalPart()) + " in exported package");
            }
            string ns = element.getAttributeValue(NamespaceUri.NULL, "ns");
            // Without ns, no context is pushed, and the element shares the context of the nearest
            // enclosing element that had one.
            if (ns == null)
            {
                return reader(this, element);
            }
            // The retained static context written where it changes (by ExpressionPresenter.startElement) applies to the subtree.
            sxpath.IndependentContext ic = new sxpath.IndependentContext(config);
            // The xml prefix is always bound, whatever the exported list holds.
            ic.setNamespaceResolver(fromExportedNamespaces(ns).put("xml", NamespaceUri.XML));
            ic.setBaseURI(element.getAttributeValue(NamespaceUri.NULL, "baseUri"));
            // Without dColl, the default collation is the codepoint collation.
            ic.setDefaultCollationName(element.getAttributeValue(NamespaceUri.NULL, "dColl") ?? lib.NamespaceConstant.CODEPOINT_COLLATION_URI);
            ic.setDefaultElementNamespace(NamespaceUri.of(element.getAttributeValue(NamespaceUri.NULL, "dElem") ?? ""));
            // The stack may be empty; in that case the context has no package data.
            ic.setPackageData(packStack.Count > 0 ? packStack.Peek() : null);
            contexts.Push(new RetainedStaticContext(ic));
            try
            {
                Expression exp = reader(this, element);
                ExpressionTool.setDeepRetainedStaticContext(exp, contexts.Peek());
                return exp;
            }
            finally
            {
                // Popped in finally, so a failing reader leaves the stack as it found it.
                contexts.Pop();
            }
        }

        private readonly Stack<RetainedStaticContext> contexts = new Stack<RetainedStaticContext>();

        /// <summary>The retained static context in force where the code being read is.</summary>
        public RetainedStaticContext getRetainedStaticContext() => contexts.Count > 0 ? contexts.Peek() : new RetainedStaticContext(env);

        /// <summary>
        /// Only element children count: text, comments and processing instructions are skipped, and
        /// children are produced lazily.
        /// </summary>
        private static IEnumerable<NodeInfo> childElements(NodeInfo element)
        {
            foreach (NodeInfo child in element.children())
            {
                if (child.getNodeKind() == Type.ELEMENT)
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// n counts from 0. The result is null when there are n or fewer element children.
        /// </summary>
        private Expression getNthChildExpression(NodeInfo element, int n) =>
            childElements(element).ElementAtOrDefault(n) is NodeInfo child ? loadExpression(child) : null;

        /// <summary>The expression of the first child element, or null if there is none.</summary>
        public Expression getFirstChildExpression(NodeInfo element) => getNthChildExpression(element, 0);

        public Expression getSecondChildExpression(NodeInfo element) => getNthChildExpression(element, 1);

        /// <summary>The expression of the child element whose role attribute is the given role, or null.</summary>
        public Expression getExpressionWithRole(NodeInfo element, string role) =>
            childElements(element).FirstOrDefault(c => role == c.getAttributeValue(NamespaceUri.NULL, "role")) is NodeInfo child ? loadExpression(child) : null;

        /// <summary>The name held (as an EQName) in an attribute, or null if the attribute is absent.</summary>
        public StructuredQName getQNameAttribute(NodeInfo element, string name)
        {
            string value = element.getAttributeValue(NamespaceUri.NULL, name);
            return value == null ? null : StructuredQName.fromEQName40(value);
        }

        /// <summary>The integer value of an attribute, or int.MinValue if the attribute is absent.</summary>
        public int getIntegerAttribute(NodeInfo element, string name)
        {
            string value = element.getAttributeValue(NamespaceUri.NULL, name);
            // int.MinValue marks an absent attribute, and callers that need a floor apply it
            // themselves, as readRules does for part. A value that is not an integer throws
            // FormatException.
            return value == null ? int.MinValue : int.Parse(value, global::System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The comparer written in exported code by AtomicComparer.save().</summary>
        public AtomicComparer makeAtomicComparer(string name, NodeInfo element)
        {
            // Prefixes nest: "DESC|GAC|c" gives a descending comparer around a generic comparer
            // for collation c. Substring(5) drops "DESC|", and Substring(4) drops "GAC|".
            if (name.StartsWith("DESC|"))
            {
                return new DescendingComparer(makeAtomicComparer(name.Substring(5), element));
            }
            if (name.StartsWith("GAC|"))
            {
                // Follows the language version of the package being read; with no package on the
                // stack, it is 31.
                int version = packStack.Count > 0 && packStack.Peek().getHostLanguageVersion() >= 40 ? 40 : 31;
                return new GenericAtomicComparer(config.getCollation(name.Substring(4)), version, null);
            }
            switch (name)
            {
                case "NC11": return NumericComparer11.getInstance();
                case "QUNC": return new UntypedNumericComparer();
                default: throw new XPathException("Unknown comparer " + Err.wrap(name) + " in exported package");
            }
        }

        /// <summary>The operator written (in its XPath form) in the op attribute of exported code.</summary>
        public static OperatorSymbol getOperator(string name)
        {
            // A linear search over every operator for the one whose XPath name matches.
            foreach (OperatorSymbol op in Enum.GetValues<OperatorSymbol>())
            {
                if (BinaryExpression.operatorName(op) == name)
                {
                    return op;
                }
            }
            throw new XPathException("Unknown operator " + Err.wrap(name) + " in exported package");
        }

        /// <summary>The namespaces written by ExpressionPresenter.getNamespacesAsString.</summary>
        public static NamespaceMap fromExportedNamespaces(string value)
        {
            NamespaceMap map = NamespaceMap.emptyMap();
            foreach (string pair in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                // Each pair is split at its first '=', so every pair must contain one. For
                // example, "a=u #=v" maps a to u and the default namespace to v, with URIs
                // percent-unescaped.
                string prefix = pair.Substring(0, eq);
                map = map.put(prefix == "#" ? "" : prefix, NamespaceUri.of(Uri.UnescapeDataString(pair.Substring(eq + 1))));
            }
            return map;
        }

        /// <summary>
        /// Note the accumulators (space-separated EQNames) an instruction applies to the documents it
        /// reads; they are bound to the package's accumulators once the package has been read.
        /// </summary>
        public static void processAccumulatorList(PackageLoaderHE loader, SourceDocument inst, string accumulatorNames)
        {
            if (accumulatorNames == null)
            {
                return;
            }
            loader.addCompletionAction(() =>
            {
                // Bound against the top-level package's registry, not that of the package on top
                // of the stack.
                AccumulatorRegistry registry = loader.getTopLevelPackage().getAccumulatorRegistry();
                HashSet<Accumulator> accumulators = new HashSet<Accumulator>();
                foreach (string name in accumulatorNames.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    accumulators.Add(registry.getAccumulator(StructuredQName.fromEQName40(name)));
                }
                inst.setUsedAccumulators(accumulators);
            });
        }

        /// <summary>Read the namespaces of the schemas a package imports: a schema-aware package cannot run in this edition (XTSE1650).</summary>
        protected internal virtual void readSchemaNamespaces(NodeInfo packageElement)
        {
            // Only the value "1" rejects the package; any other value, or none, lets it load.
            if ("1" == packageElement.getAttributeValue(NamespaceUri.NULL, "schemaAware"))
            {
                throw new XPathException("The package was compiled schema-aware, which needs a schema-aware processor", "XTSE1650");
            }
        }

        /// <summary>Import the schema components embedded in a package (or the ones supplied for its roles); this edition has none to import.</summary>
        protected internal virtual void readSchemata(NodeInfo packageElement, IDictionary<string, Schema> usedSchemata)
        {
        }

        /// <summary>A new function object for a function with the exported flags.</summary>
        protected internal virtual UserFunction makeFunction(string flags) => new UserFunction();

        /// <summary>Add the vendor (extension) function library; this edition has none.</summary>
        protected internal virtual void addVendorFunctionLibrary(FunctionLibraryList targetList, Configuration config)
        {
        }

        /// <summary>A function of the EXPath binary module; not available in this edition (XPST0017).</summary>
        protected internal virtual SystemFunction makeEXPathBinaryFunction(StructuredQName qName, int arity) =>
            throw new XPathException("EXPath binary module function " + qName.getDisplayName() + "#" + arity + " is not available", "XPST0017");

        /// <summary>A function of the EXPath file module; not available in this edition (XPST0017).</summary>
        protected internal virtual SystemFunction makeEXPathFileFunction(StructuredQName qName, int arity) =>
            throw new XPathException("EXPath file module function " + qName.getDisplayName() + "#" + arity + " is not available", "XPST0017");

        /// <summary>
        /// Bind a reference to another component of the package to its target: a global variable
        /// reference is fixed up to the variable. True if the target is not in the package.
        /// </summary>
        protected internal virtual bool processComponentReference(StylesheetPackage pack, ComponentInvocation call)
        {
            Component target = pack.getComponent(call.getSymbolicName());
            if (target == null)
            {
                // A target outside this package is reported as true, and nothing is bound.
                return true;
            }
            // Only global variable references are fixed up here; other kinds of call are left as
            // they are.
            if (call is GlobalVariableReference gvr && target.getActor() is GlobalVariable gv)
            {
                gvr.fixup(gv);
            }
            return false;
        }
    }
}
