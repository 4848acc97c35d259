using Saxon.Ejava.lang;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// Carries an XPathException through code that cannot declare it, such as iterators and
    /// callbacks; the catcher unwraps it with <see cref="getXPathException"/>.
    /// </summary>
    public class UncheckedXPathException : Throwable
    {
        private readonly XPathException cause;

        public UncheckedXPathException(XPathException cause) : base(cause.Message, cause)
        {
            this.cause = cause;
        }

        /// <summary>Wrap any exception, as an XPathException (see <see cref="XPathException.makeXPathException"/>).</summary>
        public UncheckedXPathException(global::System.Exception cause) : this(XPathException.makeXPathException(cause))
        {
        }

        /// <param name="errorCode">the local part of an error code in the standard error namespace</param>
        public UncheckedXPathException(string message, string errorCode) : this(new XPathException(message, errorCode))
        {
        }

        public XPathException getXPathException()
        {
            return cause;
        }
    }
}
