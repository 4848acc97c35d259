namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:random-number-generator($seed?): a map holding a number in [0, 1), a function giving the next
    /// generator, and a function permuting a sequence. The same seed always gives the same numbers; with
    /// no seed, the current dateTime of the execution is the seed.
    /// </summary>
    public class RandomNumberGenerator : SystemFunction
    {
        private static readonly SequenceType DOUBLE = SequenceType.one(BuiltInAtomicType.DOUBLE);
        private static readonly SpecificFunctionType NEXT_TYPE = new SpecificFunctionType(new SequenceType[0], SequenceType.one(MapType.ANY_MAP_TYPE));
        private static readonly SpecificFunctionType PERMUTE_TYPE = new SpecificFunctionType(new[] { SequenceType.ANY_SEQUENCE, SequenceType.ANY_SEQUENCE });

        /// <summary>record(number as xs:double, next as function() as map(*), permute as function(item()*) as item()*)</summary>
        public static readonly RecordType RETURN_TYPE = RecordType.nonExtensible(
            new RecordType.Field("number", DOUBLE, false),
            new RecordType.Field("next", SequenceType.one(NEXT_TYPE), false),
            new RecordType.Field("permute", SequenceType.one(PERMUTE_TYPE), false));

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item seed = arguments.Length > 0 ? arguments[0].head() : null;
            string text = seed == null ? context.getCurrentDateTime().getStringValue() : seed.getStringValue();
            ulong state = 14695981039346656037UL;
            foreach (char ch in text)
            {
                state = (state ^ ch) * 1099511628211UL;
            }
            return generator(state);
        }

        /// <summary>The next state of a SplitMix64 sequence, and the random bits it yields.</summary>
        private static ulong mix(ref ulong state)
        {
            ulong z = state += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        private static MapItem generator(ulong state)
        {
            ulong next = state;
            double number = (mix(ref next) >> 11) * (1.0 / (1UL << 53));
            MapItem map = new ExtensibleMap(31)
                .put(new StringValue("number"), new DoubleValue(number))
                .put(new StringValue("next"), new CallableFunction((c, a) => generator(next), NEXT_TYPE).withDescription("random-number-generator next"))
                .put(new StringValue("permute"), new CallableFunction((c, a) => permute(a[0], state), PERMUTE_TYPE).withDescription("random-number-generator permute"));
            return map;
        }

        /// <summary>A Fisher-Yates shuffle driven by a sequence seeded from the generator's state.</summary>
        private static Sequence permute(Sequence input, ulong state)
        {
            List<Item> items = new List<Item>(input.materialize().asIterable());
            ulong s = ~state;
            for (int i = items.Count - 1; i > 0; i--)
            {
                int j = (int)(mix(ref s) % (ulong)(i + 1));
                Item t = items[i];
                items[i] = items[j];
                items[j] = t;
            }
            return SequenceExtent.makeSequenceExtent(items);
        }
    }
}
