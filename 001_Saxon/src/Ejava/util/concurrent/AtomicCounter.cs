using System.Threading;

namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// A 64-bit counter that threads can update and read safely without locking.
    /// </summary>
    public sealed class AtomicCounter
    {
        private long value;

        public AtomicCounter(long initialValue)
        {
            value = initialValue;
        }

        /// <summary>
        /// Adds one and returns the new value.
        /// </summary>
        public long incrementAndGet() => Interlocked.Increment(ref value);

        public long get() => Interlocked.Read(ref value);
    }
}
