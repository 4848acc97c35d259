namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// A persistent map of any size: put and remove return a new map sharing structure with this one,
    /// in O(log n). Entries keep the order in which their keys were first added; replacing the value
    /// of a key keeps its position. The spec version (31, 40...) decides how keys are compared.
    /// </summary>
    public class ExtensibleMap : MapItem
    {
        private readonly int specVersion;
        private readonly ImmutableDictionary<AtomicMatchKey, long> positions;
        private readonly ImmutableSortedDictionary<long, KeyValuePair> entries;
        private readonly long nextPosition;

        public ExtensibleMap(int specVersion)
            : this(specVersion, ImmutableDictionary<AtomicMatchKey, long>.Empty, ImmutableSortedDictionary<long, KeyValuePair>.Empty, 0)
        {
        }

        private ExtensibleMap(int specVersion, ImmutableDictionary<AtomicMatchKey, long> positions,
            ImmutableSortedDictionary<long, KeyValuePair> entries, long nextPosition)
        {
            this.specVersion = specVersion;
            this.positions = positions;
            this.entries = entries;
            this.nextPosition = nextPosition;
        }

        public override GroundedValue get(AtomicValue key) =>
            positions.TryGetValue(key.asMapKey(specVersion), out long pos) ? entries[pos].value : null;

        public override int size() => positions.Count;

        public override IEnumerable<KeyValuePair> keyValuePairs() => entries.Values;

        public override MapItem put(AtomicValue key, GroundedValue value)
        {
            AtomicMatchKey k = key.asMapKey(specVersion);
            if (positions.TryGetValue(k, out long pos))
            {
                return new ExtensibleMap(specVersion, positions, entries.SetItem(pos, new KeyValuePair(key, value)), nextPosition);
            }
            return new ExtensibleMap(specVersion, positions.Add(k, nextPosition),
                entries.Add(nextPosition, new KeyValuePair(key, value)), nextPosition + 1);
        }

        public override MapItem remove(AtomicValue key)
        {
            AtomicMatchKey k = key.asMapKey(specVersion);
            if (!positions.TryGetValue(k, out long pos))
            {
                return this;
            }
            return new ExtensibleMap(specVersion, positions.Remove(k), entries.Remove(pos), nextPosition);
        }
    }
}
