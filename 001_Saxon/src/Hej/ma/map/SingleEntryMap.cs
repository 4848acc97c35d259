namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>A map with exactly one entry; the spec version (31, 40...) decides how keys are compared.</summary>
    public class SingleEntryMap : MapItem
    {
        private readonly AtomicValue key;
        private readonly GroundedValue value;
        private readonly int specVersion;

        public SingleEntryMap(AtomicValue key, GroundedValue value, int specVersion)
        {
            this.key = key;
            this.value = value;
            this.specVersion = specVersion;
        }

        /// <summary>
        /// Keys match by their asMapKey forms for this map's spec version, not by comparing the
        /// atomic values directly.
        /// </summary>
        private bool isKey(AtomicValue other) => key.asMapKey(specVersion).Equals(other.asMapKey(specVersion));

        public override GroundedValue get(AtomicValue k) => isKey(k) ? value : null;

        public override int size() => 1;

        public override bool isEmpty() => false;

        public override IEnumerable<KeyValuePair> keyValuePairs() => new[] { new KeyValuePair(key, value) };

        /// <summary>
        /// This map is never changed. A matching key gives a new single-entry map holding the
        /// caller's key k, not the stored one. Any other key gives an ExtensibleMap with the
        /// existing entry put first.
        /// </summary>
        public override MapItem put(AtomicValue k, GroundedValue v) =>
            isKey(k) ? new SingleEntryMap(k, v, specVersion) : new ExtensibleMap(specVersion).put(key, value).put(k, v);

        /// <summary>
        /// Removing an absent key returns this map itself.
        /// </summary>
        public override MapItem remove(AtomicValue k) => isKey(k) ? new EmptyMap(specVersion) : this;

        public override bool conforms(PlainType keyType, SequenceType valueType) =>
            keyType.matches(key) && valueType.matches(value, null);
    }
}
