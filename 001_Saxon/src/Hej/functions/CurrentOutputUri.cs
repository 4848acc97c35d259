namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:current-output-uri: the URI of the result being written (the base output URI of the principal
    /// result, or the href of the enclosing xsl:result-document), or empty where it is absent (temporary
    /// trees, stylesheet functions, global variables).
    /// </summary>
    public class CurrentOutputUri : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string uri = context.getCurrentOutputUri();
            return uri == null ? EmptySequence.getInstance() : new AnyURIValue(uri);
        }
    }
}
