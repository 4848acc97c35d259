namespace Saxon.Hej.trans
{
    /// <summary>
    /// Thrown when an expression is evaluated at compile time (for example while optimizing) and
    /// needs something only the dynamic context can supply, such as the current date or the
    /// implicit timezone. The caller then leaves the expression to be evaluated at run time.
    /// </summary>
    public class NoDynamicContextException : XPathException
    {
        public NoDynamicContextException(string message)
            : base("Dynamic context missing: " + message)
        {
        }
    }
}
