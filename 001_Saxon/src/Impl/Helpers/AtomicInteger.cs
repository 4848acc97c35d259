namespace Saxon.Impl.Helpers
{
    /// <summary>
    /// Represents an atomic integer value that can be safely accessed from multiple threads
    /// </summary>
    public class AtomicInteger
    {
        private int value;

        /// <summary>
        /// Initializes a new instance of the AtomicInteger class with an initial value of 0
        /// </summary>
        public AtomicInteger()
        {
            value = 0;
        }

        /// <summary>
        /// Initializes a new instance of the AtomicInteger class with a specified initial value
        /// </summary>
        /// <param name="value">The initial value of the atomic integer</param>
        public AtomicInteger(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// Atomically increments the value and returns the new value
        /// </summary>
        /// <returns>The incremented value</returns>
        public int incrementAndGet()
        {
            return System.Threading.Interlocked.Increment(ref value);
        }
        
        public int get()
        {
            // A volatile read, so the latest value written on any thread is seen.
            return System.Threading.Volatile.Read(ref value);
        }
    }
}
