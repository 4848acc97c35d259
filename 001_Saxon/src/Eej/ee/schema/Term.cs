namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A term of a content model, as the finite state machine sees it: an element declaration, a
    /// wildcard or a model group.
    /// </summary>
    public interface Term
    {
    }
}
