namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>The map with no entries; the spec version (31, 40...) decides how keys added to it are compared.</summary>
    public class EmptyMap : MapItem
    {
        public static readonly EmptyMap INSTANCE_40 = new EmptyMap(40);

        private readonly int specVersion;

        public EmptyMap(int specVersion)
        {
            this.specVersion = specVersion;
        }

        /// <summary>
        /// Every lookup misses.
        /// </summary>
        public override GroundedValue get(AtomicValue key) => null;

        public override int size() => 0;

        public override bool isEmpty() => true;

        public override IEnumerable<KeyValuePair> keyValuePairs() => new KeyValuePair[0];

        /// <summary>
        /// The new map keeps specVersion, so key comparison rules pass on to maps built from it.
        /// </summary>
        public override MapItem put(AtomicValue key, GroundedValue value) => new SingleEntryMap(key, value, specVersion);

        /// <summary>
        /// Removing from an empty map returns this same instance.
        /// </summary>
        public override MapItem remove(AtomicValue key) => this;

        /// <summary>
        /// With no entries it conforms to every map type.
        /// </summary>
        public override bool conforms(PlainType keyType, SequenceType valueType) => true;

        public override ItemType getItemType(TypeHierarchy th) => MapType.ANY_MAP_TYPE;
    }
}
