using Saxon.Ejava.util.function;

namespace Saxon.Hej.z
{
    /// <summary>An <see cref="IntPredicateProxy"/> that applies a delegate.</summary>
    public class IntPredicateLambda : IntPredicateProxy
    {
        private readonly IntPredicate predicate;

        /// <summary>
        /// Private, so instances come only through of, which adapts a plain delegate to the proxy
        /// interface.
        /// </summary>
        private IntPredicateLambda(IntPredicate predicate)
        {
            this.predicate = predicate;
        }

        public static IntPredicateLambda of(IntPredicate predicate)
        {
            return new IntPredicateLambda(predicate);
        }

        public bool test(int value)
        {
            return predicate(value);
        }
    }
}
