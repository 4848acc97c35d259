namespace Saxon.Hej.type
{
    /// <summary>A list type: its values are whitespace-separated sequences of values of the item type.</summary>
    public interface ListType : SimpleType
    {
        SimpleType getItemType();
    }
}
