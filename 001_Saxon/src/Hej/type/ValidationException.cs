namespace Saxon.Hej.type
{
    using System;
    using Saxon.Hej.trans;

    /// <summary>
    /// The exception raised when a value or document is found invalid against a schema type; it
    /// carries the ValidationFailure that describes the problem.
    /// </summary>
    public class ValidationException : XPathException
    {
        private readonly ValidationFailure failure;
        private object errorObject;

        public ValidationException(Exception cause) : base(cause)
        {
            if (cause is XPathException xe)
            {
                setErrorCodeQName(xe.getErrorCodeQName());
                setLocator(xe.getLocator());
            }
        }

        public ValidationException(ValidationFailure failure) : base(failure.getMessage())
        {
            this.failure = failure;
            setErrorCodeQName(failure.getErrorCodeQName());
            setLocator(failure);
            if (failure.hasBeenReported())
            {
                setHasBeenReported(true);
            }
        }

        /// <summary>The failure this exception reports; built from the message if there is none.</summary>
        public ValidationFailure getValidationFailure()
        {
            if (failure != null)
            {
                return failure;
            }
            ValidationFailure vf = new ValidationFailure(Message);
            vf.setErrorCodeQName(getErrorCodeQName());
            vf.setSourceLocator(getLocator());
            return vf;
        }

        public void setErrorObject(object value)
        {
            errorObject = value;
        }
    }
}
