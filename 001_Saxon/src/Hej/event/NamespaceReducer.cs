namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>
    /// A filter that makes the in-scope namespaces of each element consistent with its name and
    /// the names of its attributes: a missing binding for a prefix used in a name is added, an attribute whose prefix is
    /// bound to another URI is given a new prefix, and an
    /// unprefixed element in no namespace undeclares the default namespace.
    /// </summary>
    public class NamespaceReducer : ProxyReceiver
    {
        public NamespaceReducer(Receiver next) : base(next)
        {
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            NamespaceMap ns = namespaces;
            string prefix = elemName.getPrefix();
            NamespaceUri uri = elemName.getNamespaceUri();
            if (!uri.Equals(ns.getURIForPrefix(prefix, true)))
            {
                ns = ns.bind(prefix, uri);
            }
            foreach (AttributeInfo att in attributes)
            {
                NodeName name = att.getNodeName();
                string p = name.getPrefix();
                NamespaceUri attUri = name.getNamespaceUri();
                if (p.Length == 0 || p == "xml" || attUri.Equals(ns.getNamespaceUri(p)))
                {
                    continue;
                }
                if (ns.getNamespaceUri(p) == null)
                {
                    ns = ns.put(p, attUri);
                }
                else
                {
                    string p2 = p;
                    for (int i = 1; ns.getNamespaceUri(p2) != null; i++)
                    {
                        p2 = p + "_" + i;
                    }
                    ns = ns.put(p2, attUri);
                    attributes = attributes.put(new AttributeInfo(new FingerprintedQName(p2, attUri, name.getLocalPart()),
                        att.getType(), att.getValue(), att.getLocation(), att.getProperties()));
                }
            }
            nextReceiver.startElement(elemName, type, attributes, ns, location, properties);
        }
    }
}
