namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;

    /// <summary>
    /// The json output method (Serialization 3.1, section 10): one item (none is written as null) as
    /// JSON text through a JSONEmitter; nodes become JSON strings holding their serialization.
    /// </summary>
    public class JSONSerializer : AdaptiveEmitter
    {
        /// <summary>
        /// Comparer for map keys; when null, keys are written in the order the map itself yields
        /// them.
        /// </summary>
        private readonly Comparer<AtomicValue> propertySorter;
        private JSONEmitter json;

        /// <param name="propertySorter">the order of the keys of maps, or null for the maps' own order</param>
        public JSONSerializer(Comparer<AtomicValue> propertySorter)
        {
            this.propertySorter = propertySorter;
        }

        /// <summary>
        /// Made on first use rather than in the constructor, so it takes the writer and output
        /// properties as they are when output begins.
        /// </summary>
        private JSONEmitter emitter() => json ??= new JSONEmitter(getPipelineConfiguration(), writer, outputProperties);

        protected override void writeItem(Item item)
        {
            // The count rises on every call, so the first item passes and any later item fails
            // with SERE0023.
            if (itemCount++ > 0)
            {
                throw new XPathException("The json output method cannot serialize a sequence of more than one item", "SERE0023");
            }
            write(item);
        }

        protected override void endOutput()
        {
            // Nothing was written, meaning the sequence was empty, so the output is the JSON
            // literal null.
            if (itemCount == 0)
            {
                emitter().writeNull();
            }
        }

        private void write(GroundedValue value)
        {
            // This handles a map entry's value or an array member: an empty sequence becomes null,
            // a single item is written, and more than one item is an error.
            if (value.getLength() > 1)
            {
                throw new XPathException("A sequence of more than one item cannot be a JSON value", "SERE0023");
            }
            if (value.head() is Item item)
            {
                write(item);
            }
            else
            {
                emitter().writeNull();
            }
        }

        private void write(Item item)
        {
            switch (item)
            {
                case MapItem map:
                    // Only the exact value "yes" lets a map write the same name twice; anything
                    // else, including absence, rejects duplicates.
                    bool allowDuplicates = "yes".Equals(outputProperties.getProperty("allow-duplicate-names"));
                    // A fresh set per map, so the same name in two different maps is not a
                    // duplicate.
                    HashSet<string> keys = new HashSet<string>();
                    emitter().startMap(false);
                    foreach (KeyValuePair pair in propertySorter == null ? map.keyValuePairs() : map.keyValuePairs().OrderBy(p => p.key, propertySorter))
                    {
                        // Keys are compared by string value, so distinct keys can still collide;
                        // for example the integer 1 and the string "1" both give the name "1".
                        if (!keys.Add(pair.key.getStringValue()) && !allowDuplicates)
                        {
                            throw new XPathException("Duplicate key in JSON object: " + pair.key.getStringValue(), "SERE0022");
                        }
                        emitter().writeKey(pair.key.getUnicodeStringValue());
                        write(pair.value);
                    }
                    emitter().endMap();
                    break;
                case ArrayItem array:
                    emitter().startArray(false);
                    foreach (GroundedValue member in array.members())
                    {
                        write(member);
                    }
                    emitter().endArray();
                    break;
                case AtomicValue value:
                    emitter().writeAtomicValue(value);
                    break;
                // A node is serialized and its markup is written as a JSON string.
                case NodeInfo node:
                    emitter().writeAtomicValue(new StringValue(serializeNode(node)));
                    break;
                // Maps and arrays are matched by the cases above, so this only sees other function
                // items.
                default:
                    throw new XPathException("A function item cannot be serialized as JSON", "SERE0021");
            }
        }
    }
}
