namespace Saxon.Callbacks
{
    using System.IO;
    using Saxon.Hej.lib;

    /// <summary>
    /// The standard logger: writes each message to a text writer, by default the standard error
    /// stream.
    /// </summary>
    public class StandardLogger : Logger
    {
        private readonly TextWriter writer;

        public StandardLogger() : this(global::System.Console.Error)
        {
        }

        public StandardLogger(TextWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>A logger writing to the given writer.</summary>
        public static Logger makeLogger(TextWriter writer) => new StandardLogger(writer);

        public override void println(string message, int severity)
        {
            writer.WriteLine(message);
            writer.Flush();
        }
    }
}
