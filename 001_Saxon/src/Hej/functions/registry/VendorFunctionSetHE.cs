namespace Saxon.Hej.functions.registry
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>The saxon: functions of this edition: those the optimizer calls when it rewrites expressions.</summary>
    public class VendorFunctionSetHE : BuiltInFunctionSet
    {
        private static readonly VendorFunctionSetHE THE_INSTANCE = new VendorFunctionSetHE();

        public static VendorFunctionSetHE getInstance() => THE_INSTANCE;

        protected VendorFunctionSetHE()
        {
            register("map-untyped-contains", 2, e => e.populate(() => new MapUntypedContains(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, MapType.ANY_MAP_TYPE, ONE, null).arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE, null));
        }

        public override NamespaceUri getNamespace() => NamespaceUri.SAXON;

        /// <summary>A call on a saxon: function of this set, else on one the configuration binds (those of the licensed editions), else null.</summary>
        public override Expression bind(trans.SymbolicName.F functionName, Expression[] staticArgs, System.Collections.Generic.IDictionary<StructuredQName, int> keywords, StaticContext env, System.Collections.Generic.IList<string> reasons)
        {
            Expression call = base.bind(functionName, staticArgs, keywords, env, reasons);
            if (call != null || !functionName.getComponentName().hasURI(NamespaceUri.SAXON))
            {
                return call;
            }
            SystemFunction f = env.getConfiguration().bindSaxonExtensionFunction(functionName.getComponentName().getLocalPart(), functionName.getArity());
            if (f == null)
            {
                return null;
            }
            f.setRetainedStaticContext(env.makeRetainedStaticContext());
            return f.makeFunctionCall(staticArgs);
        }

        public override string getConventionalPrefix() => "saxon";

        /// <summary>
        /// saxon:map-untyped-contains($map, $value): whether the value equals some key as "=" would compare them:
        /// an untypedAtomic value is compared as a string with string keys and converted to the type of any other key.
        /// </summary>
        public class MapUntypedContains : SystemFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                MapItem map = (MapItem)arguments[0].head();
                AtomicValue value = (AtomicValue)arguments[1].head();
                if (!value.isUntypedAtomic())
                {
                    return BooleanValue.get(map.get(value) != null);
                }
                if (map.get(new StringValue(value.getUnicodeStringValue())) != null)
                {
                    return BooleanValue.TRUE;
                }
                AtomicComparer comparer = new GenericAtomicComparer(CodepointCollator.getInstance(), 31, context);
                foreach (KeyValuePair pair in map.keyValuePairs())
                {
                    if (!(pair.key is StringValue) && GeneralComparison.compare(value, OperatorSymbol.FEQ, pair.key, comparer, false, context, null))
                    {
                        return BooleanValue.TRUE;
                    }
                }
                return BooleanValue.FALSE;
            }
        }
    }
}
