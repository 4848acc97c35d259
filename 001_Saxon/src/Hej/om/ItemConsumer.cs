namespace Saxon.Hej.om
{
    /// <summary>Receives items one at a time; may throw XPathException.</summary>
    public delegate void ItemConsumer<in T>(T item) where T : Item;
}
