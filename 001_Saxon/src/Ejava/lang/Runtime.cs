namespace Saxon.Ejava.lang
{
    /// <summary>
    /// The running process, as far as the engine asks about it.
    /// </summary>
    public sealed class Runtime
    {
        private static readonly Runtime current = new Runtime();

        private Runtime() { }

        public static Runtime getRuntime() => current;

        /// <summary>
        /// The number of processors available to this process.
        /// </summary>
        public int availableProcessors() => global::System.Environment.ProcessorCount;
    }
}
