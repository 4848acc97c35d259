namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.functions.registry;
    using Saxon.Hej.lib;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>The functions in the map: namespace (F&amp;O 3.1 section 17.1). Maps they build compare keys by the rules of the set's language version.</summary>
    public class MapFunctionSet : BuiltInFunctionSet
    {
        /// <summary>record(key as xs:anyAtomicType, value as item()*, *): a key-value pair.</summary>
        public static readonly RecordType KVP_TYPE_EXTENSIBLE = new RecordType(new[] { "key", "value" },
            new[] { SequenceType.SINGLE_ATOMIC, SequenceType.ANY_SEQUENCE }, new string[0], true);

        /// <summary>
        /// Only two shared sets exist: any version from 40 up gets the 4.0 set, any lower version
        /// the 3.1 set.
        /// </summary>
        private static readonly MapFunctionSet INSTANCE_31 = new MapFunctionSet(31);
        private static readonly MapFunctionSet INSTANCE_40 = new MapFunctionSet(40);

        private readonly int version;

        public static MapFunctionSet getInstance(int version) => version >= 40 ? INSTANCE_40 : INSTANCE_31;

        private MapFunctionSet(int version)
        {
            this.version = version;
            // version must be set before init, since the merge options depend on it.
            init();
        }

        public override NamespaceUri getNamespace() => NamespaceUri.of(NamespaceConstant.MAP_FUNCTIONS);

        public override string getConventionalPrefix() => "map";

        private void init()
        {
            ItemType anyMap = MapType.ANY_MAP_TYPE;
            ItemType atomic = BuiltInAtomicType.ANY_ATOMIC;
            ItemType item = AnyItemType.INSTANCE;
            OptionsParameter mergeOptions = new OptionsParameter(version);
            mergeOptions.addAllowedOption("duplicates", SequenceType.SINGLE_STRING, new StringValue("use-first"));
            // Lets xsl:map report a duplicate under its own error code rather than FOJS0003.
            mergeOptions.addAllowedOption(MapMerge.ERROR_CODE_OPTION, SequenceType.SINGLE_STRING, new StringValue("FOJS0003"));
            register("merge", 1, 2, e => e.populate(() => new MapMerge(), anyMap, ONE, 0)
                .arg(0, anyMap, STAR, null).arg(1, anyMap, ONE, null).setOptionDetails(mergeOptions));
            register("size", 1, e => e.populate(() => new MapSize(), BuiltInAtomicType.INTEGER, ONE, 0).arg(0, anyMap, ONE, null));
            register("keys", 1, e => e.populate(() => new MapKeys(), atomic, STAR, 0).arg(0, anyMap, ONE, null));
            register("contains", 2, e => e.populate(() => new MapContains(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                .arg(0, anyMap, ONE, null).arg(1, atomic, ONE, null));
            register("get", 2, e => e.populate(() => new MapGet(), item, STAR, 0).arg(0, anyMap, ONE, null).arg(1, atomic, ONE, null));
            register("find", 2, e => e.populate(() => new MapFind(), ArrayItemType.ANY_ARRAY_TYPE, ONE, 0)
                .arg(0, item, STAR, null).arg(1, atomic, ONE, null));
            register("put", 3, e => e.populate(() => new MapPut(), anyMap, ONE, 0)
                .arg(0, anyMap, ONE, null).arg(1, atomic, ONE, null).arg(2, item, STAR, null));
            register("remove", 2, e => e.populate(() => new MapRemove(), anyMap, ONE, 0).arg(0, anyMap, ONE, null).arg(1, atomic, STAR, null));
            register("entry", 2, e => e.populate(() => new MapEntry(), anyMap, ONE, 0).arg(0, atomic, ONE, null).arg(1, item, STAR, null));
            SpecificFunctionType action = new SpecificFunctionType(new[] { SequenceType.SINGLE_ATOMIC, SequenceType.ANY_SEQUENCE, SequenceType.ANY_SEQUENCE });
            register("for-each", 2, e => e.populate(() => new MapForEach(), item, STAR, LATE).arg(0, anyMap, ONE, null).arg(1, action, ONE, null));
        }

        /// <summary>Base of the map functions: gives the language version of the set that made the function.</summary>
        public abstract class MapFunction : SystemFunction
        {
            protected int version() => ((MapFunctionSet)getDetails().functionSet).version;

            protected static MapItem map(Sequence arg) => (MapItem)arg.head();

            protected static AtomicValue key(Sequence arg) => (AtomicValue)arg.head();
        }

        /// <summary>
        /// map:merge($maps, $options?): the entries of all the maps; a key in several maps is handled by the
        /// duplicates option: use-first (default), use-last, use-any, combine (the values concatenated), or reject (FOJS0003,
        /// or the code given by the ERROR_CODE_OPTION, as xsl:map uses for XTDE3365).
        /// </summary>
        public class MapMerge : MapFunction
        {
            public const string ERROR_CODE_OPTION = "Q{http://saxon.sf.net/}duplicates-error-code";

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // Defaults when no options map is given.
                string duplicates = "use-first", errorCode = "FOJS0003";
                if (arguments.Length > 1)
                {
                    IDictionary<string, GroundedValue> options = getDetails().optionDetails.processSuppliedOptions(map(arguments[1]), context, version());
                    duplicates = options["duplicates"].getStringValue();
                    errorCode = options[ERROR_CODE_OPTION].getStringValue();
                    // An unknown value is FOJS0005, checked after the options are processed.
                    if (duplicates != "use-first" && duplicates != "use-last" && duplicates != "use-any" && duplicates != "combine" && duplicates != "reject")
                    {
                        throw new XPathException("Invalid value for the duplicates option of map:merge: " + duplicates, "FOJS0005");
                    }
                }
                // Starting from an EmptyMap of this version makes every key comparison follow that
                // version's rules.
                MapItem result = new EmptyMap(version());
                SequenceIterator iter = arguments[0].iterate();
                for (Item m; (m = iter.next()) != null;)
                {
                    foreach (KeyValuePair pair in ((MapItem)m).keyValuePairs())
                    {
                        GroundedValue existing = result.get(pair.key);
                        // use-first and use-any match no branch when the key exists, so the entry
                        // already present is kept.
                        if (existing == null || duplicates == "use-last")
                        {
                            result = result.put(pair.key, pair.value);
                        }
                        else if (duplicates == "combine")
                        {
                            // combine: {"a":1} and {"a":2} give "a" mapped to (1, 2).
                            result = result.put(pair.key, existing.concatenate(pair.value));
                        }
                        else if (duplicates == "reject")
                        {
                            throw new XPathException("map:merge: duplicate key " + Err.depict(pair.key), errorCode);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>map:size($map): the number of entries.</summary>
        public class MapSize : MapFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments) => Int64Value.makeIntegerValue(map(arguments[0]).size());
        }

        /// <summary>map:keys($map): the keys, in no defined order.</summary>
        public class MapKeys : MapFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                List<AtomicValue> keys = new List<AtomicValue>();
                // Order is whatever keyValuePairs yields.
                foreach (KeyValuePair pair in map(arguments[0]).keyValuePairs())
                {
                    keys.Add(pair.key);
                }
                return SequenceExtent.makeSequenceExtent(keys);
            }
        }

        /// <summary>map:contains($map, $key): true if the map has an entry with the same key.</summary>
        public class MapContains : MapFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments) =>
                BooleanValue.get(map(arguments[0]).get(key(arguments[1])) != null);
        }

        /// <summary>map:get($map, $key): the value for the key, or the empty sequence.</summary>
        public class MapGet : MapFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments) =>
                map(arguments[0]).get(key(arguments[1])) ?? (Sequence)EmptySequence.INSTANCE;
        }

        /// <summary>map:find($input, $key): an array of the values for the key in every map found in $input, at any depth of maps and arrays.</summary>
        public class MapFind : MapFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                List<GroundedValue> found = new List<GroundedValue>();
                find(arguments[0].materialize(), key(arguments[1]), found);
                return new SimpleArrayItem(found);
            }

            private static void find(GroundedValue input, AtomicValue key, List<GroundedValue> found)
            {
                foreach (Item item in input.asIterable())
                {
                    // For each map, its own value for the key comes first, then matches nested in
                    // any of its values, including that value. Nested maps are also searched
                    // inside arrays.
                    if (item is MapItem m)
                    {
                        GroundedValue v = m.get(key);
                        if (v != null)
                        {
                            found.Add(v);
                        }
                        foreach (KeyValuePair pair in m.keyValuePairs())
                        {
                            find(pair.value, key, found);
                        }
                    }
                    else if (item is ArrayItem a)
                    {
                        foreach (GroundedValue member in a.members())
                        {
                            find(member, key, found);
                        }
                    }
                }
            }
        }

        /// <summary>map:put($map, $key, $value): the map with the entry added, replacing any entry with the same key.</summary>
        public class MapPut : MapFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments) =>
                map(arguments[0]).put(key(arguments[1]), arguments[2].materialize());
        }

        /// <summary>map:remove($map, $keys): the map without the entries for the keys.</summary>
        public class MapRemove : MapFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                MapItem result = map(arguments[0]);
                SequenceIterator keys = arguments[1].iterate();
                for (Item k; (k = keys.next()) != null;)
                {
                    // Keys are removed one at a time; absent keys are passed over. An empty key
                    // list returns the map unchanged.
                    result = result.remove((AtomicValue)k);
                }
                return result;
            }
        }

        /// <summary>map:entry($key, $value): a map with the one entry.</summary>
        public class MapEntry : MapFunction
        {
            public override string getStreamerName() => "MapEntry";

            public override Sequence call(XPathContext context, Sequence[] arguments) =>
                new SingleEntryMap(key(arguments[0]), arguments[1].materialize(), version());
        }

        /// <summary>map:for-each($map, $action): the concatenated results of $action applied to each key and value.</summary>
        public class MapForEach : MapFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                FunctionItem f = (FunctionItem)arguments[1].head();
                List<Item> result = new List<Item>();
                foreach (KeyValuePair pair in map(arguments[0]).keyValuePairs())
                {
                    // Each result is materialized and appended in keyValuePairs order.
                    result.AddRange(dynamicCall(f, context, new Sequence[] { pair.key, pair.value }).materialize().asIterable());
                }
                return SequenceExtent.makeSequenceExtent(result);
            }
        }
    }
}
