using System;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// An error detected while compiling or running a stylesheet, query or XPath expression,
    /// carrying an error code (a QName, normally in the standard error namespace), a location,
    /// and flags saying what kind of error it is and whether it has been reported yet.
    /// </summary>
    public class XPathException : Saxon.Ejavax.xml.transform.TransformerException
    {
        internal static readonly NamespaceUri ERR = NamespaceUri.of("http://www.w3.org/2005/xqt-errors");

        private StructuredQName errorCode;
        private Location locator;
        private bool staticError;
        private bool typeError;
        private bool globalError;
        private bool reported;
        private XPathContext context;

        public XPathException(string message) : base(message) { }

        public XPathException(Exception cause) : base(cause) { }

        public XPathException(string message, Exception cause) : base(message, cause) { }

        /// <param name="errorCode">the local part of an error code in the standard error namespace, e.g. "XPTY0004"</param>
        public XPathException(string message, string errorCode) : base(message)
        {
            setErrorCode(errorCode);
        }

        public XPathException(string message, string errorCode, Location locator) : this(message, errorCode)
        {
            this.locator = locator;
        }

        /// <summary>An error raised during evaluation, recording the dynamic context in which it happened.</summary>
        public XPathException(string message, string errorCode, XPathContext context) : this(message, errorCode)
        {
            this.context = context;
        }

        /// <summary>
        /// Get an XPathException for any exception: the exception itself, the one wrapped by an
        /// UncheckedXPathException, an XPathException cause, or a new one wrapping it.
        /// </summary>
        public static XPathException makeXPathException(Exception e)
        {
            switch (e)
            {
                case XPathException xe:
                    return xe;
                case UncheckedXPathException ue:
                    return ue.getXPathException();
            }
            if (e.InnerException is XPathException inner)
            {
                return inner;
            }
            return new XPathException(e);
        }

        /// <summary>Make an exception carrying the message, code, location and kind of a reported error.</summary>
        public static XPathException fromXmlProcessingError(XmlProcessingError error)
        {
            if (error is XmlProcessingException xpe)
            {
                return xpe.getXPathException();
            }
            XPathException e = new XPathException(error.getMessage());
            e.errorCode = error.getErrorCodeQName();
            e.locator = error.getLocation();
            e.staticError = error.isStaticError();
            e.typeError = error.isTypeError();
            return e;
        }

        /// <summary>Set the error code as a local name in the standard error namespace; null clears it.</summary>
        public void setErrorCode(string code)
        {
            errorCode = code == null ? null : new StructuredQName("err", ERR, code);
        }

        public void setErrorCodeQName(StructuredQName code)
        {
            errorCode = code;
        }

        /// <summary>The error code, or null if none has been set.</summary>
        public StructuredQName getErrorCodeQName()
        {
            return errorCode;
        }

        public XPathException withErrorCode(string code)
        {
            setErrorCode(code);
            return this;
        }

        public XPathException withErrorCode(StructuredQName code)
        {
            setErrorCodeQName(code);
            return this;
        }

        /// <summary>Set the error code unless one is already set.</summary>
        public XPathException maybeWithErrorCode(string code)
        {
            if (errorCode == null)
            {
                setErrorCode(code);
            }
            return this;
        }

        /// <summary>Change the error code to <paramref name="newCode"/> if it is currently <paramref name="oldCode"/> (in the standard error namespace).</summary>
        public XPathException replacingErrorCode(string oldCode, string newCode)
        {
            if (errorCode != null && errorCode.hasURI(ERR) && errorCode.getLocalPart() == oldCode)
            {
                setErrorCode(newCode);
            }
            return this;
        }

        public Location getLocator()
        {
            return locator;
        }

        private Sequence errorObject;

        /// <summary>The value given as the third argument of fn:error, or null.</summary>
        public Sequence getErrorObject() => errorObject;

        public void setErrorObject(Sequence value)
        {
            errorObject = value;
        }

        public void setLocator(Location locator)
        {
            this.locator = locator?.saveLocation();
        }

        public XPathException withLocation(Location location)
        {
            setLocator(location);
            return this;
        }

        /// <summary>Set the location unless a known location is already set.</summary>
        public void maybeSetLocation(Location here)
        {
            if (here != null && Loc.isUnknown(locator))
            {
                locator = here.saveLocation();
            }
        }

        public XPathException maybeWithLocation(Location here)
        {
            maybeSetLocation(here);
            return this;
        }

        /// <summary>A copy of this exception with another message: code, location, cause and flags are kept.</summary>
        public XPathException withMessage(string message)
        {
            XPathException e = new XPathException(message, InnerException);
            e.errorCode = errorCode;
            e.locator = locator;
            e.staticError = staticError;
            e.typeError = typeError;
            e.globalError = globalError;
            e.reported = reported;
            e.context = context;
            return e;
        }

        /// <summary>The dynamic context in which the error happened, or null if not known.</summary>
        public XPathContext getXPathContext() => context;

        public void setXPathContext(XPathContext context)
        {
            this.context = context;
        }

        public XPathException withXPathContext(XPathContext context)
        {
            this.context = context;
            return this;
        }

        /// <summary>Record the dynamic context unless one is already recorded.</summary>
        public void maybeSetContext(XPathContext context)
        {
            if (this.context == null)
            {
                this.context = context;
            }
        }

        public XPathException maybeWithContext(XPathContext context)
        {
            maybeSetContext(context);
            return this;
        }

        public void setIsStaticError(bool isStatic)
        {
            staticError = isStatic;
        }

        public bool isStaticError()
        {
            return staticError;
        }

        /// <summary>Mark this as a static (compile-time) error and return it.</summary>
        public XPathException asStaticError()
        {
            staticError = true;
            return this;
        }

        public XPathException asTypeError()
        {
            typeError = true;
            return this;
        }

        public void setIsTypeError(bool isTypeError)
        {
            typeError = isTypeError;
        }

        public bool isTypeError()
        {
            return typeError;
        }

        /// <summary>Mark the error as arising while evaluating a global variable (so the location of the caller is not relevant).</summary>
        public void setIsGlobalError(bool isGlobal)
        {
            globalError = isGlobal;
        }

        public bool isGlobalError()
        {
            return globalError;
        }

        public void setHasBeenReported(bool reported)
        {
            this.reported = reported;
        }

        /// <summary>Ask whether the error has already been passed to an error reporter, so that it is not reported twice.</summary>
        public bool hasBeenReported()
        {
            return reported;
        }
    }
}
