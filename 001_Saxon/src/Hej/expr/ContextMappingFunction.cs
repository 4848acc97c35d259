namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>Maps the context item of a context (the focus) to a sequence of items, or null for none.</summary>
    public delegate SequenceIterator ContextMappingFunction(XPathContext context);
}
