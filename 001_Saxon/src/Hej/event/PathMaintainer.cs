namespace Saxon.Hej.@event
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>
    /// A filter that keeps track of the path from the document root to the current element, for
    /// use in error messages (for example those of a schema validator).
    /// </summary>
    public class PathMaintainer : ProxyReceiver
    {
        private readonly List<(NodeName name, int index)> path = new List<(NodeName, int)>();
        // For each open element (and the document), the number of children seen so far with each name.
        private readonly Stack<Dictionary<StructuredQName, int>> siblingCounters = new Stack<Dictionary<StructuredQName, int>>();

        public PathMaintainer(Receiver next) : base(next)
        {
            siblingCounters.Push(new Dictionary<StructuredQName, int>());
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            var counters = siblingCounters.Peek();
            StructuredQName key = elemName.getStructuredQName();
            int index = counters.GetValueOrDefault(key) + 1;
            counters[key] = index;
            path.Add((elemName, index));
            siblingCounters.Push(new Dictionary<StructuredQName, int>());
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            base.endElement();
            siblingCounters.Pop();
            path.RemoveAt(path.Count - 1);
        }

        /// <summary>The path to the current element, for example /a[1]/b[2].</summary>
        public AbsolutePath getAbsolutePath() => new AbsolutePath(path);
    }
}
