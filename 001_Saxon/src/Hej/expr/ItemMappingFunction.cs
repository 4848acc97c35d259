namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;

    /// <summary>A function that maps an item to another item, or to null to drop it.</summary>
    public interface ItemMappingFunction
    {
        Item mapItem(Item item);
    }
}
