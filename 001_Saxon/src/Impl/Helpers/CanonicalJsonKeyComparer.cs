using System;
using System.Collections.Generic;
using Saxon.Hej.value;

namespace Saxon.Impl.Helpers
{
    public class CanonicalJsonKeyComparer : Comparer<AtomicValue>
    {
        public override int Compare(AtomicValue a1, AtomicValue a2)
        {
            // compare the string values of the keys by code unit
            string key1 = a1.getStringValue();
            string key2 = a2.getStringValue();

            // Ordinal comparison of UTF-16 code units, independent of culture, so "Z" sorts before
            // "a".
            return StringComparer.Ordinal.Compare(key1, key2);
        }
    }
}
