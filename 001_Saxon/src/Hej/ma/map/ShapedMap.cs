namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// A map with the string keys of a Shape and one value per slot, in slot order; a null value
    /// stands for the empty sequence. Updates to a key of the shape keep the shape.
    /// </summary>
    public class ShapedMap : AbstractFixedMap
    {
        protected readonly Shape shape;
        protected readonly GroundedValue[] values;

        public ShapedMap(Shape shape, params GroundedValue[] values)
        {
            this.shape = shape;
            this.values = values;
        }

        /// <summary>Sets a slot while the map is being built, before it is handed out.</summary>
        public void initialPut(int slot, GroundedValue value)
        {
            values[slot] = value;
        }

        /// <summary>The value in the slot as given (null for an empty or absent entry).</summary>
        public GroundedValue getByPosition(int slot) => values[slot];

        protected virtual bool isPresent(int slot) => true;

        protected virtual ShapedMap withValues(GroundedValue[] newValues) => new ShapedMap(shape, newValues);

        public override GroundedValue get(AtomicValue key)
        {
            int slot = shape.getSlot(key);
            return slot < 0 || !isPresent(slot) ? null : values[slot] ?? EmptySequence.INSTANCE;
        }

        public override int size()
        {
            int n = 0;
            for (int i = 0; i < values.Length; i++)
            {
                n += isPresent(i) ? 1 : 0;
            }
            return n;
        }

        public override IEnumerable<KeyValuePair> keyValuePairs()
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (isPresent(i))
                {
                    yield return new KeyValuePair(shape.getKey(i), values[i] ?? EmptySequence.INSTANCE);
                }
            }
        }

        public override MapItem put(AtomicValue key, GroundedValue value)
        {
            int slot = shape.getSlot(key);
            if (slot < 0)
            {
                return base.put(key, value);
            }
            GroundedValue[] newValues = (GroundedValue[])values.Clone();
            newValues[slot] = value;
            return withValues(newValues);
        }
    }
}
