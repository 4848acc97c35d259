// System.Collections.Generic also has a non-generic KeyValuePair (a static helper); files importing both
// namespaces mean this one, so the alias settles the name (generic KeyValuePair<K, V> is unaffected).
global using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;

namespace Saxon.Hej.ma.map
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>One entry of a map: an atomic key and the value bound to it.</summary>
    public class KeyValuePair
    {
        public readonly AtomicValue key;
        public readonly GroundedValue value;

        public KeyValuePair(AtomicValue key, GroundedValue value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
