/*
 * Compiles an XPath expression or pattern string at run time and returns a two-entry map holding
 * the exported expression tree and a code for its static type. The options map supplies namespace
 * bindings, global variables, stub global functions and flags, and the third argument maps local
 * variable names to slot numbers and types. All of these are declared on one IndependentContext
 * before parsing. After make parses the text, the tree is type-checked, setSlots numbers
 * unnumbered local bindings and turns references to named globals into global references, and the
 * result is exported into a tree built by the controller.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.sxpath;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Hej.trans.rules;


namespace Saxon.Eej.ee.extfn  {


/**
 * Implement the function saxon:compile-xpath()
 */

public class CompileXPath : SystemFunction {

    /// <summary>
    /// Default namespace for the exported tree, and the namespace of the arg children read from
    /// stub global function definitions.
    /// </summary>
    private static readonly NamespaceUri exportURI = NamespaceUri.of(NamespaceConstant.SAXON_XSLT_EXPORT);
    private static readonly StringValue SV_TYPE = new StringValue("type");
    private static readonly StringValue SV_BACKWARDS_COMPATIBILITY = new StringValue("backwardCompatibility");
    private static readonly StringValue SV_IN_CATCH = new StringValue("inCatch");
    private static readonly StringValue SV_CONTEXT_TYPE = new StringValue("context-type");
    private static readonly StringValue SV_NAMESPACES = new StringValue("namespaces");
    private static readonly StringValue SV_GLOBALS = new StringValue("globals");
    private static readonly StringValue SV_GLOBAL_FUNCTIONS = new StringValue("globalFunctions");

    /// <summary>
    /// Key order here fixes the order of the two values passed to ShapedMap at the end of call: the
    /// exported root first, then the type code.
    /// </summary>
    private static readonly Shape compiledXPathShape = new Shape(new UnicodeString[]{
        new Twine8("expr"),  new Twine8("type") });

    /// <summary>
    /// Each argument is read with head(), so only its first item is used; the option and variable
    /// maps are then read key by key.
    /// </summary>
    public override MapItem call(XPathContext context, Sequence[] arguments)  {
        Controller controller = context.getController();
        Configuration config = controller.getConfiguration();

        AtomicValue exprValue = (AtomicValue) arguments[0].head();
        MapItem options = (MapItem) arguments[1].head();
        MapItem mapArg = (MapItem) arguments[2].head();

        // A value of "pattern" selects Pattern.make instead of expression parsing; an absent type
        // or any other value parses an expression.
        StringValue type = (StringValue)options.get(SV_TYPE);
        String exprText = exprValue.getStringValue();
        IndependentContext env = new IndependentContext(config);
        // Compile-time warnings go to the controller, prefixed with the expression text in braces
        // so the reader can see which dynamic expression raised them.
        env.setWarningHandler((msg, code, locator) => {
            String outerInstanceExprText = exprText;
            msg = "In dynamic expression {" + outerInstanceExprText + "}: " + msg;
            context.getController().warning(msg, null, null);
        });


        // An absent flag counts as false, here and for inCatch below.
        BooleanValue backwardsCompatibleValue = (BooleanValue) options.get(SV_BACKWARDS_COMPATIBILITY);
        env.setBackwardsCompatibilityMode(backwardsCompatibleValue != null && backwardsCompatibleValue.getBooleanValue());
        // The language level comes from the configuration's XPath version setting for XSLT, not
        // from the options.
        env.setXPathLanguageLevel(config.getConfigurationProperty<int>(Feature<int>.XPATH_VERSION_FOR_XSLT));
        BooleanValue inCatch = (BooleanValue) options.get(SV_IN_CATCH);
        Boolean boolInCatch = inCatch != null && inCatch.getBooleanValue();
        StringValue ctxTypeValue = (StringValue)options.get(SV_CONTEXT_TYPE);
        ItemType contextItemType = AnyItemType.INSTANCE;
        MapItem namespaces = (MapItem) options.get(SV_NAMESPACES);
        if (namespaces != null) {
            // Each key is a prefix and each value a URI. For prefix map with value ~, the
            // conventional URI for map is looked up first, and the switch below supplies
            // MAP_FUNCTIONS only if that gives no URI.
            foreach (KeyValuePair pair in namespaces.keyValuePairs()) {
                String prefix = pair.key.getStringValue();
                String uri = pair.value.getUnicodeStringValue().ToString();
                if (uri.Equals("~")) {
                    // this means "apply the conventional URI for this prefix"
                    uri = Saxon.Hej.lib.NamespaceConstant.getUriForConventionalPrefix(prefix);
                }
                // Only a ~ value with no conventional URI reaches this check; map and array get
                // fixed URIs and any other prefix raises an XPathException.
                if (uri == null) {
                    switch (prefix) {
                    case "map":
                        uri = NamespaceConstant.MAP_FUNCTIONS;
                        break;
                    case "array":
                        uri = NamespaceConstant.ARRAY_FUNCTIONS;
                        break;
                    default:
                        throw new XPathException("Unknown URI for defaulted prefix " + prefix);
                    }
                }

                env.declareNamespace(prefix, NamespaceUri.of(uri));
            }
        }

        // Each key is a variable name in Clark form, and its value is a node whose sType attribute
        // gives the required type through makeType. The key strings are also kept in globalNames,
        // and after parsing isGlobalReference compares variable names against them.
        MapItem globals = (MapItem) options.get(SV_GLOBALS);
        List<String> globalNames = new List<String>();
        if (globals != null) {
            foreach (KeyValuePair pair in globals.keyValuePairs()) {
                globalNames.Add(pair.key.getStringValue());
                String stype = ((NodeInfo)pair.value).getAttributeValue(NamespaceUri.NULL, "sType");
                env.declareVariable(StructuredQName.fromClarkName(pair.key.getStringValue())).setRequiredType(makeType(stype));
            }
        }

        // Declares each standard error variable, so that references to them in the text resolve at
        // parse time.
        foreach (StructuredQName name in StandardNames.errorVariables) {
            env.declareVariable(name);
        }
        // Tracks the highest slot given in mapArg. Locals found later start one above it, so if
        // slots 0 and 3 are supplied, the first unnumbered binding gets slot 4.
        int maxMapSlot = 0;
        if (mapArg != null) {
            // Each value is a sequence whose item 1 is the slot number as an integer and whose
            // item 2 is the type string; item 0 is not read here.
            foreach (KeyValuePair pair in mapArg.keyValuePairs()) {
                GroundedValue varDetails = pair.value;
                String stype = varDetails.itemAt(2).getStringValue();
                int slot = (int)(((Int64Value) varDetails.itemAt(1)).longValue());
                if (slot > maxMapSlot) {
                    maxMapSlot = slot;
                }
                XPathVariable var = env.declareVariable(StructuredQName.fromClarkName(pair.key.getStringValue()));
                var.setSlotNumber(slot);
                var.setRequiredType(makeType(stype));
            }
        }

        FunctionLibraryList libList = new FunctionLibraryList();
        LocalFunctionLibrary local = new LocalFunctionLibrary(context.getConfiguration());

        // Copies the function libraries of the package that holds this call, keeping their order,
        // so the compiled expression sees the same functions as the calling stylesheet.
        StylesheetPackage pack = (StylesheetPackage)getRetainedStaticContext().getPackageData();
        foreach (FunctionLibrary lib2 in pack.getFunctionLibrary().getLibraryList()) {
            // The built-in fn library is replaced, at the same position, by the XPath 3.1, XSLT
            // 3.0 and vendor function sets.
            if (lib2 is BuiltInFunctionSet && ((BuiltInFunctionSet)lib2).getNamespace().Equals(NamespaceUri.FN)) {
                libList.addFunctionLibrary(XPath31FunctionSet.getInstance());
                libList.addFunctionLibrary(XSLT30FunctionSet.getInstance());
                libList.addFunctionLibrary(config.getVendorFunctionSet());
            } else if (lib2 is StylesheetFunctionLibrary || lib2 is ExecutableFunctionLibrary) {
                // match the order of preference in the XSLT case
                libList.addFunctionLibrary(new PublicStylesheetFunctionLibrary(lib2));
            } else {
                libList.addFunctionLibrary(lib2);
            }
        }

        // Keys are name#arity strings. Each value is a node whose parent is the exported function
        // element.
        MapItem globalFunctions = (MapItem)options.get(SV_GLOBAL_FUNCTIONS);

        // A separate static context, used only to parse the declared as types of stub functions
        // and their parameters.
        IndependentContext bodyEnv = new IndependentContext(config);

        XPathParser parser = config.newExpressionParser("XP", false, env);
        if (globalFunctions != null) {
            // Matches arg elements in the export namespace, which are the parameter children of
            // each function element.
            NodeTest nodeTest = NamedXNodeType.make(Saxon.Hej.type.Type.ELEMENT, exportURI, "arg", config);
            // A fresh package that owns the stub functions' components, separate from the calling
            // package.
            StylesheetPackage pack2 = new StylesheetPackage(config);
            foreach (KeyValuePair pair in globalFunctions.keyValuePairs()) {
                String f = pair.key.getStringValue();
                NodeInfo body = (NodeInfo)pair.value;
                body = (NodeInfo)body.getParent();
                SequenceType result = SequenceType.ANY_SEQUENCE;
                String requiredType = body.getAttributeValue(NamespaceUri.NULL, "as");
                if (requiredType != null) {
                    result = parser.parseSequenceType(requiredType, bodyEnv);
                }

                // A key such as f#2 splits into the name f and the arity text 2. Arity text that
                // is not a number is reported as an XPathException.
                String[] parts = Regex.Split(f, "#");
                int arity;

                try {
                    arity = Utils.ParseInt(parts[1]);
                } catch (NumberFormatException) {
                    throw new XPathException("Function arity must be an integer");
                }

                SymbolicName.F name = new SymbolicName.F(StructuredQName.fromClarkName(parts[0]), arity);
                UserFunction func = new UserFunction();
                func.setFunctionName(name.getComponentName());
                // Each stub gets a public component declared in pack2, and the function is linked
                // back to that component.
                Component component = Component.makeComponent(func, Visibility.PUBLIC, VisibilityProvenance.DEFAULTED, pack2, pack2);
                func.setDeclaringComponent(component);

                func.setResultType(result);
                // The body is a placeholder string literal such as BODY(f#2), not code taken from
                // the function element.
                func.setBody(new StringLiteral("BODY(" + f + ")"));
                UserFunctionParameter[] parameters = new UserFunctionParameter[arity];
                int p = 0;
                NodeInfo param;

                // Parameters are filled in document order of the arg children, and p ends as the
                // count of arg elements read.
                SequenceIterator pi = body.iterateChildAxis(nodeTest);
                while ((param = (NodeInfo)pi.next()) != null) {
                    UserFunctionParameter usf = new UserFunctionParameter();
                    String parameterName = param.getAttributeValue(NamespaceUri.NULL, "name");
                    result = SequenceType.ANY_SEQUENCE;
                    // This reads "as" from the parameter element, so each parameter gets its own
                    // declared type.
                    requiredType = param.getAttributeValue(NamespaceUri.NULL, "as");
                    if (requiredType != null) {
                        result = parser.parseSequenceType(requiredType, bodyEnv);
                    }
                    usf.setRequiredType(result);
                    usf.setVariableQName(StructuredQName.fromEQName40(parameterName));
                    parameters[p++] = usf;
                }

                func.setParameterDefinitions(parameters);
                // The stack frame is sized to the number of parameters actually read.
                func.setStackFrameMap(new SlotManager(p));

                local.addFunction(func);
            }
        }

        // The stub library is added after every package library, so it comes last in the list.
        libList.addFunctionLibrary(local);
        env.setFunctionLibrary(libList);

        Expression expr;
        try {
            // Both branches use the same env, so the namespaces, variables and functions declared
            // above apply to patterns and expressions alike.
            if (type != null && "pattern".Equals(type.getStringValue())) {
                expr = Pattern.make(exprText, env, null);
            } else {
                // Parses the whole string, from position 0 to end of input, and sets the catch
                // depth when the inCatch option is true.
                expr = make(exprText, env, 0, Tokenizer.END_OF_INPUT, null, boolInCatch);
            }
        } catch (XPathException e) {
            // Any static error is rethrown with code XTDE3160. The new message keeps the original
            // text and appends the expression.
            throw new XPathException("Static error in XPath expression supplied to saxon:compile-XPath: " + e.Message
                                     + ". Expression: {" + exprText + "}").withErrorCode("XTDE3160");
        }

        ExpressionVisitor visitor = new ExpressionVisitor(config);
        visitor.setStaticContext(env);
        // Type checking assumes that any item may be the context item.
        expr = expr.typeCheck(visitor, new ContextItemStaticInfo(contextItemType));

        Dictionary<StructuredQName, LocalVariableBinding> internalSlotMap = new Dictionary<StructuredQName, LocalVariableBinding>();
        // Slot allocation runs after type checking. Local bindings are numbered from one above the
        // highest slot taken from mapArg.
        expr = setSlots(expr, globalNames, internalSlotMap, maxMapSlot + 1);

        // The exported tree is written into a fresh builder from the controller, with timing
        // output turned off.
        Builder builder = controller.makeBuilder();
        builder.setTiming(false);
        ExpressionPresenter presenter = new ExpressionPresenter(config, builder);
        presenter.setDefaultNamespace(exportURI);
        expr.export(presenter);
        // The first child of the built root is the exported expression element, and it becomes the
        // expr entry.
        NodeInfo root = (NodeInfo)builder.getCurrentRoot().iterateChildAxis(AnyGNode.TEST).next();

        // The static type, taken after type checking and slot allocation, is encoded as an alpha
        // code string for the type entry.
        StringValue map2 = new StringValue(expr.getStaticType().toAlphaCode());

        return new ShapedMap(compiledXPathShape, new GroundedValue[]{root, map2});
    }

    /// <summary>
    /// Only type strings that start with map( give a specific type: exactly one map of any kind.
    /// Every other string gives item()*. For example, map(xs:string, item()) becomes map(*) with
    /// exactly-one cardinality.
    /// </summary>
    private SequenceType makeType(String type) {
        SequenceType st = SequenceType.ANY_SEQUENCE;
        if (type.StartsWith("map(")) {
            st = new SequenceType(MapType.ANY_MAP_TYPE, StaticProperty.EXACTLY_ONE);
        }
        return st;
    }
    /**
     * Parse an XPath expression embedded within some other syntactic construct
     * (typically, an XML element) and return the AST representing
     * the expression. The terminating token of the expression must be one of
     * ")", "]", "}", ",", ";". The surrounding XPath expression will often be a
     * substring of a longer string.
     *
     * @param expression   The text of the expression to be parsed.
     * @param env the static context for the expression
     * @param start the position within the XPath expression of the first character to be considered
     * @param finished a predicate returning true if the supplied token is terminal
     * @param codeInjector an (optional) code injector, if any, allowing an alternative grammar to be defined
     * @param inCatch true if the expression is parsed as if within a catch clause
     * @return An abstract representation of the expression. This will always be an instance
     *         of class Expression.
     * @throws XPathException in the event of a static error in the expression
    */
    public static Expression make(String expression, StaticContext env, int start, Predicate<Tokenizer> finished, CodeInjector codeInjector, Boolean inCatch) {
        env.getXPathVersion();
        // Each call creates a new parser, so the catch depth and code injector settings stay with
        // this parse only.
        XPathParser parser = env.getConfiguration().newExpressionParser("XP", false, env);
        if (inCatch) {
            parser.setCatchDepth(1);
        }
        if(codeInjector != null){
            parser.setCodeInjector(codeInjector);
        }
        // Parsing begins at start and stops where finished reports a terminal token.
        Expression exp = parser.parse(expression, start, finished, env);

        // Every node in the tree gets a retained static context made from env, and this happens
        // before simplification.
        ExpressionTool.setDeepRetainedStaticContext(exp, env.makeRetainedStaticContext());

        return exp.simplify();
    }

    /**
     * Walk the expression tree to allocate slots for local variables
     *
     * @param expr        the expression to be examined
     * @param globals     the list of global variables
     * @param internalSlotMap the bindings allocated so far, indexed by variable name
     * @param nextSlot    the next slot number available for allocation
     * @return the expression after allocating slots
     */
    private Expression setSlots(Expression expr, List<String> globals, Dictionary<StructuredQName, LocalVariableBinding> internalSlotMap, int nextSlot) {
        // A global variable reference at the root is returned as a replacement, and nothing below
        // it is walked.
        Expression e2 = isGlobalReference(expr, globals);
        if (e2 != null) {
            return e2;
        }
        if (expr is Assignation) {
            Assignation asn = (Assignation) expr;
            // Only a binding whose slot number is still -999 gets a new slot; a binding that
            // already has a number keeps it. The new binding is recorded under its name so that
            // references below can be linked to it.
            if (asn.getLocalSlotNumber() == -999) {
                StructuredQName name = asn.getVariableQName();
                LocalVariableBinding var2 = new LocalVariableBinding(name, asn.getStaticType());
                var2.setSlotNumber(nextSlot);
                asn.setSlotNumber(nextSlot);
                MapUtils.Put(internalSlotMap, name, var2);
                nextSlot++;
            }
        }

        // A reference whose binding still has slot -999 is relinked to the binding recorded under
        // the same name in internalSlotMap.
        if (expr is LocalVariableReference) {
            LocalVariableReference ref2 = (LocalVariableReference) expr;
            if (ref2.getBinding().getLocalSlotNumber() == -999) {
                StructuredQName name = ref2.getVariableName();
                ref2.fixup(MapUtils.Get(internalSlotMap, name));
            }
        }

        // A child that is a global reference is replaced through its operand; any other child is
        // walked recursively with the same map.
        foreach (Operand o in expr.operands()) {
            Expression child = o.getChildExpression();
            e2 = isGlobalReference(child, globals);
            if (e2 != null) {
                o.setChildExpression(e2);
            } else {
                setSlots(child, globals, internalSlotMap, nextSlot);
            }

        }
        return expr;
    }

    /// <summary>
    /// A name without a Q{ prefix is given an empty namespace, so x is looked up as Q{}x. On a
    /// match, a new GlobalVariableReference with the same name and retained static context is
    /// returned; otherwise the result is null.
    /// </summary>
    private Expression isGlobalReference(Expression expr, List<String> globals) {
        if (expr is VariableReference) {
            String eqname = ((VariableReference) expr).getEQName();
            if (!eqname.StartsWith("Q{")) {
                eqname = "Q{}" + eqname;
            }
            if (globals.Contains(eqname)) {
                GlobalVariableReference ref2 = new GlobalVariableReference(((VariableReference) expr).getVariableName());
                ref2.setRetainedStaticContext(expr.getRetainedStaticContext());
                return ref2;
            }
        }
        return null;
    }


    /// <summary>
    /// Holds the stub functions keyed by name and arity, so f#1 and f#2 are separate entries.
    /// </summary>
    private class LocalFunctionLibrary : ExecutableFunctionLibrary {

        readonly Dictionary<SymbolicName.F, UserFunction> lib = new Dictionary<SymbolicName.F, UserFunction>();


        public LocalFunctionLibrary(Configuration config) : base(config) {
        }


        /// <summary>
        /// Availability depends only on the name and arity; the schema and language level are not
        /// consulted.
        /// </summary>
        public override bool isAvailable(SymbolicName.F functionName, Schema schema, int languageLevel) {
            return lib.ContainsKey(functionName);
        }


        public override Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<String> reasons)
        {
            // Returns null when no stub has this name and arity.
            UserFunction fd = MapUtils.Get(lib, functionName);
            if (fd == null) {
                return null;
            }
            // The stub's parameter definitions are replaced by one item()* parameter for each
            // supplied argument. The returned call carries the arguments and the function name.
            UserFunctionParameter[] params2 = new UserFunctionParameter[staticArgs.Length];
            int i = 0;
            foreach (Expression arg in staticArgs)
            {
                UserFunctionParameter p = new UserFunctionParameter();
                p.setRequiredType(SequenceType.ANY_SEQUENCE);
                params2[i++] = p;
            }
            fd.setParameterDefinitions(params2);

            UserFunctionCall uf = new UserFunctionCall();
            uf.setArguments(staticArgs);
            uf.setFunctionName(functionName.getComponentName());
            return uf;
        }

        public override FunctionLibrary copy() {
            // this can't be copied, because its "library" is dynamically allocated
            return null;
        }

        public override void addFunction(UserFunction fn) {
            // The key is built from the function's own name and arity, so the same function can
            // later be found with the SymbolicName used in a call.
            MapUtils.Put(lib, new SymbolicName.F(fn.getFunctionName(), fn.getArity()), fn);
        }


        /// <summary>
        /// Returns the stub itself as the function item, or null when no stub has this name and
        /// arity.
        /// </summary>
        public override FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) {
            return MapUtils.Get(lib, functionName);
        }
    }
}


}
