using System;

namespace Saxon.Hej.z
{
    /// <summary>An <see cref="IntToIntMap"/> held as parallel arrays searched in order: quicker than hashing for a handful of keys.
    /// The default value is int.MinValue.</summary>
    public class IntToIntArrayMap : IntToIntMap
    {
        private int[] keys;
        private int[] values;
        private int used;

        public IntToIntArrayMap(int capacity)
        {
            // At least one slot, so the doubling in put never starts from zero.
            keys = new int[Math.Max(capacity, 1)];
            values = new int[keys.Length];
        }

        public int getDefaultValue()
        {
            return int.MinValue;
        }

        /// <summary>
        /// Linear scan, so the cost grows with the number of keys. A stored int.MinValue reads the
        /// same as an absent key.
        /// </summary>
        public int get(int key)
        {
            for (int i = 0; i < used; i++)
            {
                if (keys[i] == key)
                {
                    return values[i];
                }
            }
            return int.MinValue;
        }

        public void put(int key, int value)
        {
            // An existing key is overwritten in place and size is unchanged; new keys are appended
            // in insertion order.
            for (int i = 0; i < used; i++)
            {
                if (keys[i] == key)
                {
                    values[i] = value;
                    return;
                }
            }
            if (used == keys.Length)
            {
                Array.Resize(ref keys, used * 2);
                Array.Resize(ref values, used * 2);
            }
            keys[used] = key;
            values[used++] = value;
        }

        public int size()
        {
            return used;
        }
    }
}
