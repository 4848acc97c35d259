namespace Saxon.Hej.ma.map
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// Base for 4.0 maps whose entries are fixed when they are made: an update copies the entries into
    /// an ExtensibleMap and applies the change there.
    /// </summary>
    public abstract class AbstractFixedMap : MapItem
    {
        /// <summary>A builder for a map whose keys are compared by the rules of the given spec version (31, 40...).</summary>
        public static GeneralMapBuilder getBuilder(int specVersion) => new GeneralMapBuilder(specVersion);

        private MapItem toExtensibleMap()
        {
            MapItem map = new ExtensibleMap(40);
            foreach (KeyValuePair pair in keyValuePairs())
            {
                map = map.put(pair.key, pair.value);
            }
            return map;
        }

        public override MapItem put(AtomicValue key, GroundedValue value) => toExtensibleMap().put(key, value);

        public override MapItem remove(AtomicValue key) => get(key) == null ? this : toExtensibleMap().remove(key);
    }
}
