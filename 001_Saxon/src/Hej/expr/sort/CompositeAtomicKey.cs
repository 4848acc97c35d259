namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;

    /// <summary>The key of a composite grouping key: equal when the keys of all its parts are equal, in order (a null part, for an empty key, equals only null).</summary>
    public class CompositeAtomicKey
    {
        private readonly IList<AtomicMatchKey> keys;

        public CompositeAtomicKey(IList<AtomicMatchKey> keys)
        {
            this.keys = keys;
        }

        public override bool Equals(object o)
        {
            if (!(o is CompositeAtomicKey other) || other.keys.Count != keys.Count)
            {
                return false;
            }
            for (int i = 0; i < keys.Count; i++)
            {
                if (!Equals(keys[i], other.keys[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int h = 0x3c7a1b;
            foreach (AtomicMatchKey k in keys)
            {
                h = h * 31 + (k?.GetHashCode() ?? 0);
            }
            return h;
        }
    }
}
