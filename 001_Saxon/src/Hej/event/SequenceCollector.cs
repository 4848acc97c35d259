namespace Saxon.Hej.@event
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>A sequence writer that keeps the items it is given, in order, in a list.</summary>
    public class SequenceCollector : SequenceWriter
    {
        private readonly List<Item> list = new List<Item>();

        public SequenceCollector(PipelineConfiguration pipe) : base(pipe)
        {
        }

        public override void write(Item item)
        {
            list.Add(item);
        }

        /// <summary>The items collected, as a sequence.</summary>
        public GroundedValue getSequence() => SequenceExtent.makeSequenceExtent(list);

        public IList<Item> getList() => list;

        /// <summary>The first item collected, or null if there is none.</summary>
        public Item getFirstItem() => list.Count == 0 ? null : list[0];
    }
}
