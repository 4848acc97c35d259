namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>The fixed list of string keys shared by many ShapedMaps; each key has a slot number, its position in the list.</summary>
    public class Shape
    {
        private readonly StringValue[] keys;
        private readonly Dictionary<AtomicMatchKey, int> slots = new Dictionary<AtomicMatchKey, int>();

        public Shape(params UnicodeString[] names)
        {
            keys = new StringValue[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                keys[i] = new StringValue(names[i]);
                slots.Add(keys[i].asMapKey(40), i);
            }
        }

        public int size() => keys.Length;

        public StringValue getKey(int slot) => keys[slot];

        /// <summary>The slot of the key, or -1 if the shape has no such key.</summary>
        public int getSlot(AtomicValue key) => slots.TryGetValue(key.asMapKey(40), out int slot) ? slot : -1;
    }
}
