namespace Saxon.Hej.lib
{
    /// <summary>Destination of the messages the processor reports, each with a severity.</summary>
    public abstract class Logger
    {
        /// <summary>
        /// Severity levels passed to println, rising in seriousness. DISASTER has no shorthand
        /// method.
        /// </summary>
        public const int INFO = 0;
        public const int WARNING = 1;
        public const int ERROR = 2;
        public const int DISASTER = 3;

        /// <summary>
        /// The subclass chooses the destination; severity is one of the constants above.
        /// </summary>
        public abstract void println(string message, int severity);

        public void info(string message)
        {
            println(message, INFO);
        }

        public void warning(string message)
        {
            println(message, WARNING);
        }

        public void error(string message)
        {
            println(message, ERROR);
        }
    }
}
