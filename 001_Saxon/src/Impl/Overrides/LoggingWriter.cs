/*
 * Adapts text output to a logger by buffering characters and emitting each completed line as an
 * INFO message.
 */
using System.Text;
using System.IO;
using Saxon.Ejava.lang;
using Saxon.Hej.lib;

namespace Saxon.Impl.Overrides
{
    public class LoggingWriter : TextWriter
    {
        private readonly Logger logger;

        public override Encoding Encoding => Encoding.UTF8;

        private readonly Saxon.Ejava.lang.StringBuilder builder = new Saxon.Ejava.lang.StringBuilder();

        public LoggingWriter(Logger logger)
        {
            this.logger = logger;
        }

        public override void Write(char[] cbuf, int off, int len)
        {
            for (int i = 0; i < len; i++)
            {
                char ch = cbuf[off + i];
                Write(ch);
            }
        }

        /// <summary>
        /// A newline ends the line and is not logged itself; other characters, including '\r', are
        /// buffered.
        /// </summary>
        public override void Write(char ch)
        {
            if (ch == '\n')
            {
                logger.println(builder.ToString(), Logger.INFO);
                builder.setLength(0);
            }
            else
            {
                builder.append(ch);
            }
        }

        /// <summary>
        /// Emits a trailing partial line so text written without a final newline is not lost; Close
        /// relies on this.
        /// </summary>
        public override void Flush()
        {
            if (builder.length() > 0)
            {
                logger.println(builder.ToString(), Logger.INFO);
                builder.setLength(0);
            }
        }

        public override void Close()
        {
            Flush();
        }

    }

}
