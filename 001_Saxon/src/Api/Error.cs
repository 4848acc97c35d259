namespace Saxon.Api
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>An error or warning reported to an <see cref="ErrorReporter"/>: a view of the engine's XmlProcessingError.</summary>
    public class Error
    {
        private readonly XmlProcessingError error;

        internal Error(XmlProcessingError error)
        {
            this.error = error;
        }

        public string Message => error.getMessage();

        /// <summary>The error code, or null if there is none.</summary>
        public QName ErrorCode
        {
            get
            {
                StructuredQName code = error.getErrorCodeQName();
                return code == null ? null : new QName(code);
            }
        }

        /// <summary>The URI of the module holding the error, or null if unknown.</summary>
        public string ModuleUri => error.getLocation()?.getSystemId();

        /// <summary>The line number of the error, or -1 if unknown.</summary>
        public int LineNumber => error.getLocation()?.getLineNumber() ?? -1;

        /// <summary>The column number of the error, or -1 if unknown.</summary>
        public int ColumnNumber => error.getLocation()?.getColumnNumber() ?? -1;

        public bool IsWarning => error.isWarning();

        public bool IsStaticError => error.isStaticError();

        public bool IsTypeError => error.isTypeError();

        /// <summary>The engine's error object.</summary>
        public XmlProcessingError UnderlyingError => error;

        public override string ToString() => error.getMessage();
    }
}
