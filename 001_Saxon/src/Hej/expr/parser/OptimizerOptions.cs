namespace Saxon.Hej.expr.parser
{
    /// <summary>
    /// A set of optimizer options, one bit each (loop lifting, variable and function inlining, indexing,
    /// keys, switch rewrites, just-in-time compilation, regex caching, ...). The options an optimizer
    /// acts on are those both requested and permitted by the edition.
    /// </summary>
    public class OptimizerOptions
    {
        /// <summary>Every option an optimizer can act on.</summary>
        public static readonly OptimizerOptions FULL_EE_OPTIMIZATION = new OptimizerOptions(0x1FFFF);

        private readonly int options;

        public OptimizerOptions(int options)
        {
            this.options = options;
        }

        public int getOptions() => options;

        public bool isSet(int option) => (options & option) != 0;

        /// <summary>The options set in both this set and the other.</summary>
        public OptimizerOptions intersect(OptimizerOptions other) => new OptimizerOptions(options & other.options);
    }
}
