namespace Saxon.Hej.functions.registry
{
    using System;
    using System.Collections.Generic;
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A table of built-in functions in one namespace. Each entry, keyed by local name and arity, gives
    /// the implementation factory, the result type and cardinality, property flags, and for each argument
    /// its required type, its usage and the result to return when that argument is empty.
    /// </summary>
    public abstract class BuiltInFunctionSet : FunctionLibrary
    {
        public const int ONE = StaticProperty.EXACTLY_ONE;
        public const int OPT = StaticProperty.ALLOWS_ZERO_OR_ONE;
        public const int STAR = StaticProperty.ALLOWS_ZERO_OR_MORE;
        public const int PLUS = StaticProperty.ALLOWS_ONE_OR_MORE;

        /// <summary>Result cardinality of a function called only for its side effects: the result is always empty.</summary>
        public const int SIDE = StaticProperty.EMPTY;

        /// <summary>Property: calls must not be evaluated early (at compile time or out of a loop).</summary>
        public const int LATE = 512;

        /// <summary>Properties: a call depends on the context item, the context position, the context size.</summary>
        public const int CITEM = 4;
        public const int POSN = 2048;
        public const int LAST = 4096;

        /// <summary>Property: the result is empty only when argument 0 is empty.</summary>
        public const int CARD0 = 1 << 7;

        /// <summary>
        /// Property of an arity-1 entry: the function is sequence-variadic, so a call with any other number of
        /// arguments is a call with the sequence of all of them as its one argument.
        /// </summary>
        public const int SEQV = 1 << 14;

        /// <summary>
        /// Property: the function controls the compilation of its call (as saxon:unindexed marks its argument): its
        /// makeOptimizedFunctionCall rewrite is applied before the arguments are optimized, and the call is never
        /// evaluated early.
        /// </summary>
        public const int CTRL = 1 << 15;

        /// <summary>Argument usage flags, combined with the argument cardinality.</summary>
        public const int INS = 1 << 24;
        public const int ABS = 1 << 25;
        public const int TRA = 1 << 26;
        public const int NAV = 1 << 27;

        /// <summary>The result for an argument whose emptiness makes the result empty.</summary>
        public static readonly Sequence EMPTY = EmptySequence.INSTANCE;

        private readonly Dictionary<string, Entry> functionTable = new Dictionary<string, Entry>(200);

        public virtual NamespaceUri getNamespace() => NamespaceUri.FN;

        public virtual string getConventionalPrefix() => "fn";

        /// <summary>Copies every entry of another set in the same namespace into this one.</summary>
        public void importFunctionSet(BuiltInFunctionSet importee)
        {
            if (!importee.getNamespace().Equals(getNamespace()))
            {
                throw new ArgumentException("Cannot import a function set in " + importee.getNamespace() + " into one in " + getNamespace());
            }
            foreach (KeyValuePair<string, Entry> e in importee.functionTable)
            {
                functionTable[e.Key] = e.Value;
            }
        }

        /// <summary>Removes entries: for "name#arity" that arity, for a bare name every arity.</summary>
        protected void removeFunctions(params string[] names)
        {
            foreach (string name in names)
            {
                foreach (string key in new List<string>(functionTable.Keys))
                {
                    if (key == name || key.StartsWith(name + "#", StringComparison.Ordinal))
                    {
                        functionTable.Remove(key);
                    }
                }
            }
        }

        /// <summary>Adds (or replaces) the entry for one name and arity, filled in by the builder.</summary>
        public void register(string name, int arity, Action<Entry> builder)
        {
            register(name, arity, arity, builder);
        }

        /// <summary>Adds one entry for each arity in the range; the builder declares the arguments of the highest arity.</summary>
        public void register(string name, int minArity, int maxArity, Action<Entry> builder)
        {
            for (int arity = minArity; arity <= maxArity; arity++)
            {
                Entry e = new Entry(new StructuredQName(getConventionalPrefix(), getNamespace(), name), arity);
                e.functionSet = this;
                builder(e);
                functionTable[name + "#" + arity] = e;
            }
        }

        /// <summary>The entry for a local name and arity, or null if there is none.</summary>
        public virtual Entry getFunctionDetails(string name, int arity)
        {
            return functionTable.TryGetValue(name + "#" + arity, out Entry e) ? e : null;
        }

        /// <summary>A new instance of the function with this local name and arity.</summary>
        /// <exception cref="XPathException">XPST0017 if there is no such function</exception>
        public virtual SystemFunction makeFunction(string name, int arity)
        {
            Entry entry = getFunctionDetails(name, arity);
            if (entry == null)
            {
                string prefix = getConventionalPrefix();
                throw new XPathException("No function " + (prefix.Length == 0 ? "" : prefix + ":") + name + "#" + arity, "XPST0017");
            }
            SystemFunction f = entry.functionFactory();
            f.setDetails(entry);
            f.setArity(arity);
            return f;
        }

        /// <summary>
        /// A call on the function if it is in this set's namespace and registered at this arity. Built-in
        /// functions here have no parameter names, so a call with keyword arguments is not bound.
        /// </summary>
        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)
        {
            SystemFunction f = getFunctionItem(functionName, env) as SystemFunction;
            if (f == null)
            {
                StructuredQName name = functionName.getComponentName();
                Entry variadic = name.getNamespaceUri().Equals(getNamespace()) ? getFunctionDetails(name.getLocalPart(), 1) : null;
                if (variadic == null || (variadic.properties & SEQV) == 0)
                {
                    return null;
                }
                f = makeFunction(name.getLocalPart(), 1);
                f.setRetainedStaticContext(env.makeRetainedStaticContext());
                staticArgs = new[] { Saxon.Hej.expr.instruct.Block.makeBlock(staticArgs) };
            }
            if (keywords != null && keywords.Count > 0)
            {
                reasons?.Add("Function " + f.getDescription() + " does not accept keyword arguments");
                return null;
            }
            return f.makeFunctionCall(staticArgs);
        }

        /// <summary>The function as an item bound to the static context, or null if this set does not have it.</summary>
        public virtual FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            StructuredQName name = functionName.getComponentName();
            if (!name.getNamespaceUri().Equals(getNamespace()) || getFunctionDetails(name.getLocalPart(), functionName.getArity()) == null)
            {
                return null;
            }
            SystemFunction f = makeFunction(name.getLocalPart(), functionName.getArity());
            f.setRetainedStaticContext(staticContext.makeRetainedStaticContext());
            return f;
        }

        public virtual bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) =>
            functionName.getComponentName().getNamespaceUri().Equals(getNamespace()) && getFunctionDetails(functionName.getComponentName().getLocalPart(), functionName.getArity()) != null;

        /// <summary>The set is immutable once built, so it is its own copy.</summary>
        public virtual FunctionLibrary copy() => this;

        /// <summary>The definition of one built-in function at one arity.</summary>
        public class Entry
        {
            public StructuredQName name;
            public int arity;
            public Supplier<SystemFunction> functionFactory;
            public ItemType itemType;
            public int cardinality;
            public int properties;
            public SequenceType[] argumentTypes;
            public OperandUsage[] usage;
            /// <summary>Per argument: the result of the call when that argument is empty, or null.</summary>
            public Sequence[] resultIfEmpty;
            /// <summary>Per argument: the expression to use when the argument is omitted, or null.</summary>
            public Supplier<Expression>[] defaultValues;
            /// <summary>The set that registered this entry, which also holds the entries for the other arities of the name.</summary>
            public BuiltInFunctionSet functionSet;
            /// <summary>The options accepted in an options-map argument, or null if the function has none.</summary>
            public OptionsParameter optionDetails;

            public Entry(StructuredQName name, int arity)
            {
                this.name = name;
                this.arity = arity;
                argumentTypes = new SequenceType[arity];
                usage = new OperandUsage[arity];
                resultIfEmpty = new Sequence[arity];
                defaultValues = new Supplier<Expression>[arity];
            }

            public Entry populate(Supplier<SystemFunction> functionFactory, ItemType itemType, int cardinality, int properties)
            {
                this.functionFactory = functionFactory;
                this.itemType = itemType;
                this.cardinality = cardinality;
                this.properties = properties;
                return this;
            }

            /// <summary>
            /// Declares argument a: its item type, its cardinality combined with an optional usage flag
            /// (INS, ABS, TRA, NAV; otherwise the usage follows from the type), and the result when it is empty.
            /// Arguments beyond this entry's arity are ignored.
            /// </summary>
            public Entry arg(int a, ItemType type, int options, Sequence resultIfEmpty)
            {
                if (a >= arity)
                {
                    return this;
                }
                argumentTypes[a] = SequenceType.makeSequenceType(type, options & StaticProperty.CARDINALITY_MASK);
                usage[a] = (options & INS) != 0 ? OperandUsage.INSPECTION
                    : (options & ABS) != 0 ? OperandUsage.ABSORPTION
                    : (options & TRA) != 0 ? OperandUsage.TRANSMISSION
                    : (options & NAV) != 0 ? OperandUsage.NAVIGATION
                    : Operand.typeDeterminedUsage(type);
                this.resultIfEmpty[a] = resultIfEmpty;
                return this;
            }

            public Entry setOptionDetails(OptionsParameter details)
            {
                optionDetails = details;
                return this;
            }

            /// <summary>As <see cref="arg(int, ItemType, int, Sequence)"/>, with the expression used when the argument is omitted.</summary>
            public Entry arg(int a, ItemType type, int options, Sequence resultIfEmpty, Supplier<Expression> defaultValue)
            {
                arg(a, type, options, resultIfEmpty);
                if (a < arity)
                {
                    defaultValues[a] = defaultValue;
                }
                return this;
            }
        }
    }
}
