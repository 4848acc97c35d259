namespace Saxon.Hej.@event
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.serialize;
    using Saxon.Hej.type;
    using Properties = Saxon.Ejava.util.Properties;

    /// <summary>
    /// Passes on, for each element, only the namespace bindings that differ from its parent's: new
    /// or changed bindings, the default namespace bound to "" where it is undeclared, and (with
    /// undeclare-prefixes=yes) other prefixes bound to "" where they are undeclared.
    /// </summary>
    public class NamespaceDifferencer : ProxyReceiver
    {
        private readonly bool undeclarePrefixes;
        private readonly Stack<NamespaceMap> inScope = new Stack<NamespaceMap>();

        public NamespaceDifferencer(Receiver next, Properties details) : base(next)
        {
            undeclarePrefixes = "yes".Equals(details.getProperty(SaxonOutputKeys.UNDECLARE_PREFIXES));
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            NamespaceMap parent = inScope.Count == 0 ? NamespaceMap.emptyMap() : inScope.Peek();
            inScope.Push(namespaces);
            NamespaceMap diff = NamespaceMap.emptyMap();
            foreach (NamespaceBinding b in namespaces)
            {
                if (!b.getNamespaceUri().Equals(parent.getNamespaceUri(b.getPrefix())))
                {
                    diff = diff.put(b.getPrefix(), b.getNamespaceUri());
                }
            }
            foreach (NamespaceBinding b in parent)
            {
                if (namespaces.getNamespaceUri(b.getPrefix()) == null && (b.getPrefix().Length == 0 || undeclarePrefixes))
                {
                    diff = diff.put(b.getPrefix(), NamespaceUri.NULL);
                }
            }
            nextReceiver.startElement(elemName, type, attributes, diff, location, properties);
        }

        public override void endElement()
        {
            inScope.Pop();
            nextReceiver.endElement();
        }
    }
}
