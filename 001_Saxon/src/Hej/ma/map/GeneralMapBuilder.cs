namespace Saxon.Hej.ma.map
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>Builds a map with keys of any type, entry by entry; a later put of the same key replaces the value.</summary>
    public class GeneralMapBuilder
    {
        private MapItem map;

        public GeneralMapBuilder(int specVersion)
        {
            map = new ExtensibleMap(specVersion);
        }

        public void put(AtomicValue key, GroundedValue value)
        {
            map = map.put(key, value);
        }

        public MapItem getCompletedMap() => map;
    }
}
