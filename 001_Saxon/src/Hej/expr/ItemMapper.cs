namespace Saxon.Hej.expr
{
    using System;
    using Saxon.Hej.om;

    /// <summary>Makes item mapping functions from delegates.</summary>
    public static class ItemMapper
    {
        public static ItemMappingFunction of(Func<Item, Item> function)
        {
            return new Lambda(function);
        }

        /// <summary>An item mapping function that applies a delegate.</summary>
        public class Lambda : ItemMappingFunction
        {
            private readonly Func<Item, Item> function;

            public Lambda(Func<Item, Item> function)
            {
                this.function = function;
            }

            public Item mapItem(Item item) => function(item);
        }
    }
}
