namespace Saxon.Hej.type
{
    using System.Collections.Generic;

    /// <summary>A type matched by an item when any one of its alternatives matches it.</summary>
    public interface ChoiceType
    {
        IEnumerable<ItemType> getAlternatives();
    }
}
