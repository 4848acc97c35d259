namespace Saxon.Hej.lib
{
    using System.Text;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>
    /// The default error reporter: writes each error or warning, with its location and (unless
    /// switched off) its error code, to a logger.
    /// </summary>
    public class StandardErrorReporter : ErrorReporter
    {
        private readonly Logger logger;
        /// <summary>
        /// Error codes are included unless setOutputErrorCodes(false) is called.
        /// </summary>
        private bool outputErrorCodes = true;

        public StandardErrorReporter(Logger logger)
        {
            this.logger = logger;
        }

        /// <summary>Whether messages include the error code.</summary>
        public void setOutputErrorCodes(bool include)
        {
            outputErrorCodes = include;
        }

        public void report(XmlProcessingError error)
        {
            StringBuilder sb = new StringBuilder(error.isWarning() ? "Warning" : "Error");
            Location loc = error.getLocation();
            if (loc != null)
            {
                if (loc.getLineNumber() > 0)
                {
                    sb.Append(" on line ").Append(loc.getLineNumber());
                    if (loc.getColumnNumber() > 0)
                    {
                        sb.Append(" column ").Append(loc.getColumnNumber());
                    }
                }
                // A null or empty system id is left out.
                if (!string.IsNullOrEmpty(loc.getSystemId()))
                {
                    sb.Append(" of ").Append(loc.getSystemId());
                }
            }
            // The code and message go on the next line, indented by two spaces; for example "
            // XTDE0640  message".
            sb.Append(":\n  ");
            StructuredQName code = error.getErrorCodeQName();
            if (outputErrorCodes && code != null)
            {
                sb.Append(code.getLocalPart()).Append("  ");
            }
            sb.Append(error.getMessage());
            // The severity is only ever WARNING or ERROR, never INFO or DISASTER.
            logger.println(sb.ToString(), error.isWarning() ? Logger.WARNING : Logger.ERROR);
        }
    }
}
