namespace Saxon.Hej.lib
{
    using System.IO;

    /// <summary>A logger writing messages at or above a threshold severity to a text writer, by default the standard error stream.</summary>
    public class StandardLogger : Logger
    {
        private readonly TextWriter writer;
        private int threshold = INFO;

        public StandardLogger() : this(global::System.Console.Error)
        {
        }

        public StandardLogger(TextWriter writer)
        {
            this.writer = writer;
        }

        public void setThreshold(int threshold)
        {
            this.threshold = threshold;
        }

        public override void println(string message, int severity)
        {
            if (severity >= threshold)
            {
                writer.WriteLine(message);
                writer.Flush();
            }
        }
    }
}
