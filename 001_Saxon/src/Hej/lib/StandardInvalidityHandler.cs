namespace Saxon.Hej.lib
{
    using System.Text;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The default InvalidityHandler: writes each invalidity, with its location, error code, broken
    /// constraint and path, to the configuration's Logger, and counts them.
    /// </summary>
    public class StandardInvalidityHandler : InvalidityHandler
    {
        private readonly Configuration config;
        private string systemId;
        private int errorCount;

        public StandardInvalidityHandler(Configuration config)
        {
            this.config = config;
        }

        /// <summary>Starts a new episode: the count goes back to zero.</summary>
        public virtual void startReporting(string systemId)
        {
            this.systemId = systemId;
            errorCount = 0;
        }

        public virtual void reportInvalidity(Invalidity failure)
        {
            StringBuilder sb = new StringBuilder("Validation error");
            if (failure.getLineNumber() > 0)
            {
                sb.Append(" on line ").Append(failure.getLineNumber());
                if (failure.getColumnNumber() > 0)
                {
                    sb.Append(" column ").Append(failure.getColumnNumber());
                }
            }
            string sysId = string.IsNullOrEmpty(failure.getSystemId()) ? systemId : failure.getSystemId();
            if (!string.IsNullOrEmpty(sysId))
            {
                sb.Append(" of ").Append(sysId);
            }
            sb.Append(":\n  ");
            if (failure.getErrorCode() != null)
            {
                sb.Append(failure.getErrorCode()).Append(": ");
            }
            sb.Append(failure.getMessage());
            if (failure.getConstraintReference() != null)
            {
                sb.Append("\n  Constraint: ").Append(failure.getConstraintReference());
                if (failure.getSchemaPart() > 0)
                {
                    sb.Append(" (XML Schema Part ").Append(failure.getSchemaPart()).Append(')');
                }
            }
            AbsolutePath path = failure.getPath();
            if (path != null)
            {
                sb.Append("\n  Path: ").Append(path);
            }
            AbsolutePath contextPath = failure.getContextPath();
            if (contextPath != null)
            {
                sb.Append("\n  Context: ").Append(contextPath);
            }
            config.getLogger().println(sb.ToString(), Logger.ERROR);
            errorCount++;
        }

        /// <summary>The number of invalidities reported since the episode started.</summary>
        public int getErrorCount() => errorCount;

        /// <summary>Everything has been written already, so the result is empty.</summary>
        public virtual Sequence endReporting() => EmptySequence.INSTANCE;
    }
}
