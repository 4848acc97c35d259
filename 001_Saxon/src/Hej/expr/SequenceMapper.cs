namespace Saxon.Hej.expr
{
    using System;
    using Saxon.Hej.om;

    /// <summary>Makes mapping functions from delegates.</summary>
    public static class SequenceMapper
    {
        /// <summary>A mapping function that applies a delegate.</summary>
        public class Lambda : MappingFunction
        {
            private readonly Func<Item, SequenceIterator> function;

            public Lambda(Func<Item, SequenceIterator> function)
            {
                this.function = function;
            }

            public SequenceIterator map(Item item) => function(item);
        }
    }
}
