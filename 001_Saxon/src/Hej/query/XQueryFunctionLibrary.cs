namespace Saxon.Hej.query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.functions;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// The functions declared in the modules of a query. A call may come before the declaration it refers to:
    /// it is then bound to a function object that the declaration, when it comes, takes over. Calls whose
    /// function is never declared are reported (XPST0017) once the whole query has been read.
    /// </summary>
    public class XQueryFunctionLibrary : FunctionLibrary
    {
        private readonly Configuration config;
        private readonly Dictionary<SymbolicName.F, XQueryFunction> functions = new Dictionary<SymbolicName.F, XQueryFunction>();
        private readonly Dictionary<SymbolicName.F, UserFunction> undeclared = new Dictionary<SymbolicName.F, UserFunction>();
        private readonly Dictionary<SymbolicName.F, List<Expression>> forwardReferences = new Dictionary<SymbolicName.F, List<Expression>>();

        private static readonly HashSet<string> reservedNamespaces = new HashSet<string> {
            "", NamespaceConstant.XML, NamespaceConstant.SCHEMA, NamespaceConstant.SCHEMA_INSTANCE, NamespaceConstant.FN,
            NamespaceConstant.MATH, NamespaceConstant.MAP_FUNCTIONS, NamespaceConstant.ARRAY_FUNCTIONS };

        public XQueryFunctionLibrary(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration() => config;

        /// <summary>True if functions cannot be declared in the namespace (XQST0045).</summary>
        public static bool isReservedNamespace(NamespaceUri uri) => reservedNamespaces.Contains(uri.ToString());

        /// <summary>Register a declared function, before its body is parsed (so that it may call itself). XQST0034 if it is declared already.</summary>
        public void declareFunction(XQueryFunction function)
        {
            SymbolicName.F key = function.getIdentificationKey();
            if (functions.ContainsKey(key))
            {
                throw new XPathException("Duplicate declaration of function " + function.getFunctionName().getDisplayName() + "#" + key.getArity(),
                    "XQST0034", function.getLocation()).asStaticError();
            }
            if (undeclared.TryGetValue(key, out UserFunction early))
            {
                undeclared.Remove(key);
            }
            function.setUserFunction(early ?? new UserFunction());
            functions[key] = function;
        }

        /// <summary>The declaration of the function with this name and arity, or null.</summary>
        public XQueryFunction getDeclaration(StructuredQName name, int arity) =>
            functions.TryGetValue(new SymbolicName.F(name, arity), out XQueryFunction f) ? f : null;

        public IEnumerable<NamespaceUri> getNamespaces() => functions.Keys.Select(k => k.getComponentName().getNamespaceUri()).Distinct().ToList();

        public IEnumerable<XQueryFunction> getFunctionsForNamespace(NamespaceUri uri) =>
            functions.Values.Where(f => f.getFunctionName().getNamespaceUri().Equals(uri)).ToList();

        /// <summary>Make functions declared elsewhere (in a separately compiled library) available here.</summary>
        public void addFunctions(NamespaceUri uri, IEnumerable<XQueryFunction> declarations)
        {
            foreach (XQueryFunction f in declarations)
            {
                functions[f.getIdentificationKey()] = f;
            }
        }

        public void processAllFunctions(Action<XQueryFunction> action)
        {
            foreach (XQueryFunction f in functions.Values.ToList())
            {
                action(f);
            }
        }

        /// <summary>
        /// The function that a call or reference names: the declared one, or (for a name in a namespace where
        /// functions may be declared) one that a later declaration will define. Null if the caller cannot see it.
        /// </summary>
        private UserFunction lookup(SymbolicName.F name, StaticContext env, IList<string> reasons, Expression reference)
        {
            if (functions.TryGetValue(name, out XQueryFunction f))
            {
                if (f.isPrivate() && f.getStaticContext() != env)
                {
                    reasons?.Add("The function " + name.getComponentName().getDisplayName() + " is private to its module");
                    return null;
                }
                return f.getUserFunction();
            }
            if (isReservedNamespace(name.getComponentName().getNamespaceUri()))
            {
                return null;
            }
            if (!undeclared.TryGetValue(name, out UserFunction early))
            {
                undeclared[name] = early = new UserFunction();
                early.setFunctionName(name.getComponentName());
                forwardReferences[name] = new List<Expression>();
            }
            forwardReferences[name].Add(reference);
            return early;
        }

        public Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)
        {
            UserFunctionCall call = new UserFunctionCall();
            UserFunction function = lookup(functionName, env, reasons, call);
            if (function == null)
            {
                return null;
            }
            Expression[] args = staticArgs;
            if (keywords != null && keywords.Count > 0)
            {
                XQueryFunction f = getDeclaration(functionName.getComponentName(), functionName.getArity());
                if (f == null)
                {
                    reasons.Add("Keyword arguments can be used only in calls on functions declared earlier");
                    return null;
                }
                args = new Expression[staticArgs.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = keywords.Values.Contains(i) ? null : staticArgs[i];
                }
                UserFunctionParameter[] parameters = f.getParameterDefinitions();
                foreach (KeyValuePair<StructuredQName, int> k in keywords)
                {
                    int position = Array.FindIndex(parameters, p => p.getVariableQName().Equals(k.Key));
                    if (position < 0 || args[position] != null)
                    {
                        reasons.Add("The function has no parameter named " + k.Key.getDisplayName() + " that is not otherwise supplied");
                        return null;
                    }
                    args[position] = staticArgs[k.Value];
                }
            }
            call.setFunctionName(functionName.getComponentName());
            call.setFunction(function);
            call.setArguments(args);
            return call;
        }

        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) =>
            lookup(functionName, staticContext, null, null);

        public bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) => functions.ContainsKey(functionName);

        /// <summary>The library is shared by all modules of a query, so a copy is the library itself.</summary>
        public FunctionLibrary copy() => this;

        /// <summary>Check that every function called or referenced before its declaration has been declared (XPST0017 otherwise).</summary>
        public void bindUnboundFunctionCalls()
        {
            foreach (KeyValuePair<SymbolicName.F, UserFunction> u in undeclared)
            {
                Expression first = forwardReferences[u.Key].FirstOrDefault(e => e != null);
                throw new XPathException("Cannot find a " + u.Key.getArity() + "-argument function named " + u.Key.getComponentName().getEQName() + "()",
                    "XPST0017", first?.getLocation()).asStaticError();
            }
        }

        /// <summary>Compile the bodies of all the functions declared.</summary>
        public void fixupGlobalFunctions()
        {
            foreach (XQueryFunction f in functions.Values)
            {
                f.compile();
            }
        }
    }
}
