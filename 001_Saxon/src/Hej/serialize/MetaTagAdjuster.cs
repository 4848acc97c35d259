namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// For the html and xhtml methods with include-content-type="yes" (the default): writes a
    /// <c>meta http-equiv="Content-Type"</c> element as the first child of the head element, giving
    /// the media type and encoding, and drops any such meta element the head already has.
    /// </summary>
    public class MetaTagAdjuster : ProxyReceiver
    {
        private readonly bool xhtml;
        private readonly string content;
        /// <summary>
        /// Element depth, counted even while a dropped subtree is skipped, so start and end events
        /// stay paired.
        /// </summary>
        private int level;
        /// <summary>
        /// Depth of the head element while it is open, else -1; only its direct children are
        /// checked for a meta to drop.
        /// </summary>
        private int headLevel = -1;
        /// <summary>
        /// Depth of the meta element being dropped, else -1; everything inside it is swallowed
        /// until its end tag.
        /// </summary>
        private int droppedLevel = -1;
        /// <summary>
        /// Only the first head gets a generated meta; a later head element passes through
        /// unchanged.
        /// </summary>
        private bool headSeen;

        public MetaTagAdjuster(Receiver next, Properties props, bool xhtml) : base(next)
        {
            this.xhtml = xhtml;
            string media = props.getProperty(SaxonOutputKeys.MEDIA_TYPE) ?? "text/html";
            // Media type and encoding default to text/html and UTF-8, giving for example
            // "text/html; charset=UTF-8".
            content = media + "; charset=" + (props.getProperty(SaxonOutputKeys.ENCODING) ?? "UTF-8");
        }

        /// <summary>The element's local name in lower case if it is an HTML element for this method, else null.</summary>
        private string htmlName(NodeName name)
        {
            if (xhtml)
            {
                // With xhtml, names must be in the XHTML namespace and match case exactly.
                return name.hasURI(NamespaceUri.XHTML) ? name.getLocalPart() : null;
            }
            // With html, no-namespace and XHTML names both count and case is ignored, so HEAD
            // matches head.
            return name.getURI().Length == 0 || name.hasURI(NamespaceUri.XHTML) ? name.getLocalPart().ToLowerInvariant() : null;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            level++;
            if (droppedLevel >= 0)
            {
                return;
            }
            string local = htmlName(elemName);
            // Example: with head at depth 2, only a meta at depth 3 is a candidate.
            if (headLevel >= 0 && level == headLevel + 1 && local == "meta")
            {
                foreach (AttributeInfo att in attributes)
                {
                    // The attribute name and value are compared without case, and the value is
                    // trimmed first, so " Content-TYPE " matches.
                    if (att.getNodeName().getLocalPart().ToLowerInvariant() == "http-equiv" && Whitespace.trim(att.getValue()).ToLowerInvariant() == "content-type")
                    {
                        droppedLevel = level;
                        return;
                    }
                }
            }
            // The head start tag must go out first, so the generated meta becomes its first child.
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
            if (local == "head" && !headSeen)
            {
                headSeen = true;
                headLevel = level;
                // Takes the head's prefix and namespace, so the meta is in the same namespace as
                // the head.
                NodeName meta = new FingerprintedQName(elemName.getPrefix(), elemName.getNamespaceUri(), "meta");
                List<AttributeInfo> atts = new List<AttributeInfo> {
                    new AttributeInfo(new NoNamespaceName("http-equiv"), BuiltInAtomicType.UNTYPED_ATOMIC, "Content-Type", Loc.NONE, ReceiverOption.NONE),
                    new AttributeInfo(new NoNamespaceName("content"), BuiltInAtomicType.UNTYPED_ATOMIC, content, Loc.NONE, ReceiverOption.NONE) };
                nextReceiver.startElement(meta, Untyped.INSTANCE, SmallAttributeMap.of(atts), namespaces, Loc.NONE, ReceiverOption.NONE);
                nextReceiver.endElement();
            }
        }

        public override void endElement()
        {
            if (droppedLevel >= 0)
            {
                // Depth is decremented on every end event; dropping stops only when the dropped
                // meta itself closes.
                if (level-- == droppedLevel)
                {
                    droppedLevel = -1;
                }
                return;
            }
            // Leaving the head means later meta elements are kept as written.
            if (level-- == headLevel)
            {
                headLevel = -1;
            }
            nextReceiver.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Text inside a dropped meta is discarded along with the element.
            if (droppedLevel < 0)
            {
                nextReceiver.characters(chars, locationId, properties);
            }
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            if (droppedLevel < 0)
            {
                nextReceiver.comment(chars, locationId, properties);
            }
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            if (droppedLevel < 0)
            {
                nextReceiver.processingInstruction(target, data, locationId, properties);
            }
        }
    }
}
