namespace Saxon.Hej.ma.jnode
{
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>The root of a JSON tree: a JNode with no parent, selector or position, holding a map or array.</summary>
    public class RootJNode : JNode
    {
        private static readonly ConditionalWeakTable<MapOrArray, RootJNode> roots = new ConditionalWeakTable<MapOrArray, RootJNode>();
        private static long counter;
        private readonly long sequenceNumber = Interlocked.Increment(ref counter);

        private RootJNode(MapOrArray content) : base(null, null, -1, content) { }

        /// <summary>The root JNode over a map or array, made on first request and the same node afterwards.</summary>
        public static RootJNode obtainRootJNode(MapOrArray content) => roots.GetValue(content, c => new RootJNode(c));

        /// <summary>A number ordering the trees by creation, used for document order between trees.</summary>
        public long getSequenceNumber() => sequenceNumber;
    }
}
