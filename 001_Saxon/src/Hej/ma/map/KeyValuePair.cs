namespace Saxon.Hej.ma.map
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// One entry of a map: an atomic key and the value bound to it. Files that also import
    /// System.Collections.Generic (which has a non-generic KeyValuePair) name it through an alias.
    /// </summary>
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
