using System.Collections.Generic;
using Saxon.Hej.expr.sort;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// The map that saxon:key-map returns: a view of the entries of a range key's index whose key lies between a
    /// lower and an upper bound (each inclusive, null for none), in codepoint order; each value is the list of nodes.
    /// </summary>
    public class RangeKey : AbstractFixedMap
    {
        private readonly UnicodeString min;
        private readonly UnicodeString max;
        private readonly SortedDictionary<AtomicMatchKey, object> index;

        public RangeKey(UnicodeString min, UnicodeString max, SortedDictionary<AtomicMatchKey, object> index)
        {
            this.min = min;
            this.max = max;
            this.index = index;
        }

        private bool inRange(UnicodeString key)
        {
            CodepointCollator c = CodepointCollator.getInstance();
            return (min == null || c.compareStrings(key, min) >= 0) && (max == null || c.compareStrings(key, max) <= 0);
        }

        public override GroundedValue get(AtomicValue key)
        {
            UnicodeString s = key.getUnicodeStringValue();
            return inRange(s) && index.TryGetValue(key.getXPathMatchKey(CodepointCollator.getInstance(), 0, 31), out object nodes)
                ? SequenceExtent.makeSequenceExtent((List<NodeInfo>)nodes) : null;
        }

        public override int size()
        {
            int n = 0;
            foreach (Saxon.Hej.ma.map.KeyValuePair unused in keyValuePairs())
            {
                n++;
            }
            return n;
        }

        public override IEnumerable<Saxon.Hej.ma.map.KeyValuePair> keyValuePairs()
        {
            foreach (KeyValuePair<AtomicMatchKey, object> e in index)
            {
                AtomicValue key = e.Key.asAtomic();
                if (inRange(key.getUnicodeStringValue()))
                {
                    yield return new Saxon.Hej.ma.map.KeyValuePair(key, SequenceExtent.makeSequenceExtent((List<NodeInfo>)e.Value));
                }
            }
        }
    }
}
