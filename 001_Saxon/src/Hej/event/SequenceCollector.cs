namespace Saxon.Hej.@event
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>A sequence writer that keeps the items it is given, in order, in a list.</summary>
    public class SequenceCollector : SequenceWriter
    {
        private List<Item> list;

        public SequenceCollector(PipelineConfiguration pipe) : this(pipe, 50)
        {
        }

        public SequenceCollector(PipelineConfiguration pipe, int estimatedSize) : base(pipe)
        {
            list = new List<Item>(estimatedSize);
        }

        public void reset()
        {
            list = new List<Item>(list.Count);
        }

        public override void write(Item item)
        {
            list.Add(item);
        }

        /// <summary>The items collected, as a sequence.</summary>
        public Sequence getSequence() => SequenceExtent.makeSequenceExtent(list);

        public SequenceIterator iterate() => getSequence().iterate();

        public IList<Item> getList() => list;

        /// <summary>The first item collected, or null if there is none.</summary>
        public Item getFirstItem() => list.Count == 0 ? null : list[0];
    }
}
