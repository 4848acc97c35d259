namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:error($code?, $description?, $error-object?): raises a dynamic error with the given QName as its
    /// code (FOER0000 if none), the description as its message, and the error object.
    /// </summary>
    public class Error : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            QNameValue code = getArity() > 0 ? (QNameValue)arguments[0].head() : null;
            string description = getArity() > 1 ? arguments[1].head().getStringValue() : "Error signalled by application call on error()";
            XPathException e = new XPathException(description, "FOER0000", context);
            if (code != null)
            {
                e.setErrorCodeQName(code.getStructuredQName());
            }
            if (getArity() > 2)
            {
                e.setErrorObject(arguments[2].materialize());
            }
            throw e;
        }
    }
}
