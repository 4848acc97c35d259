namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// A user function declared as a memo function: the result of a call is kept, and a later call with the
    /// same arguments (atomic values equal as map keys, the same nodes and other items) returns it again.
    /// </summary>
    public class MemoFunction : UserFunction
    {
        private readonly ConcurrentDictionary<ArgumentsKey, GroundedValue> results = new ConcurrentDictionary<ArgumentsKey, GroundedValue>();

        public override bool isMemoFunction() => true;

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            ArgumentsKey key = new ArgumentsKey(arguments.Select(a => a.materialize()).ToArray());
            if (!results.TryGetValue(key, out GroundedValue result))
            {
                result = base.call(context, key.values).materialize();
                results[key] = result;
            }
            return result;
        }

        private sealed class ArgumentsKey
        {
            internal readonly Sequence[] values;
            private readonly List<object> keys = new List<object>();

            internal ArgumentsKey(GroundedValue[] values)
            {
                this.values = values;
                foreach (GroundedValue v in values)
                {
                    keys.Add(v.getLength());
                    keys.AddRange(v.asIterable().Select(i => i is AtomicValue a ? a.asMapKey(40) : (object)i));
                }
            }

            public override bool Equals(object obj) => obj is ArgumentsKey other && keys.SequenceEqual(other.keys);

            public override int GetHashCode() => keys.Aggregate(17, (h, k) => h * 31 + k.GetHashCode());
        }
    }
}
