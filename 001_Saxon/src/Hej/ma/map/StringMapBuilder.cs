namespace Saxon.Hej.ma.map
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// Builds a map whose keys are strings, entry by entry. A repeated key replaces the earlier
    /// value, unless a combiner is set: then the value becomes combiner(earlier, later).
    /// </summary>
    public class StringMapBuilder
    {
        /// <summary>Merges the value already held for a key with a new one; the builder has no dynamic context, so context is null.</summary>
        public delegate GroundedValue Combiner(GroundedValue existing, GroundedValue addition, XPathContext context);

        private MapItem map;
        private Combiner combiner;

        /// <summary>The spec version (31, 40...) of the map built, which decides how keys added to it later are compared.</summary>
        public StringMapBuilder(int specVersion)
        {
            map = new ExtensibleMap(specVersion);
        }

        public void setCombiner(Combiner combiner)
        {
            this.combiner = combiner;
        }

        public void put(UnicodeString key, GroundedValue value)
        {
            StringValue k = new StringValue(key);
            GroundedValue existing = combiner == null ? null : map.get(k);
            map = map.put(k, existing == null ? value : combiner(existing, value, null));
        }

        public MapItem getCompletedMap() => map;

        /// <summary>As getCompletedMap, for callers that know no key was put twice.</summary>
        public MapItem getCompletedMapConfidently() => map;
    }
}
