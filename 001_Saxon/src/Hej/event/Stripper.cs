namespace Saxon.Hej.@event
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A filter that removes whitespace-only text nodes from the elements a space-stripping rule
    /// selects, except where the nearest xml:space attribute says "preserve".
    /// </summary>
    public class Stripper : ProxyReceiver
    {
        /// <summary>Codes returned by SpaceStrippingRule.isSpacePreserving.</summary>
        public const int ALWAYS_STRIP = 1;
        public const int ALWAYS_PRESERVE = 2;

        private readonly SpaceStrippingRule rule;
        // Per open element: bit 0 set if its whitespace text is stripped, bit 1 set if xml:space="preserve" is in force.
        private readonly Stack<int> states = new Stack<int>();

        public Stripper(SpaceStrippingRule rule, Receiver next) : base(next)
        {
            this.rule = rule;
        }

        public override void startDocument(int properties)
        {
            states.Clear();
            base.startDocument(properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            bool preserve = states.Count > 0 && (states.Peek() & 2) != 0;
            AttributeInfo space = attributes.get(NamespaceUri.XML, "space");
            if (space != null)
            {
                string v = space.getValue().Trim();
                preserve = v == "preserve" || (v != "default" && preserve);
            }
            bool strip = !preserve && rule.isSpacePreserving(elemName, type) == ALWAYS_STRIP;
            states.Push((strip ? 1 : 0) | (preserve ? 2 : 0));
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            states.Pop();
            base.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (states.Count > 0 && (states.Peek() & 1) != 0 && Whitespace.isAllWhite(chars))
            {
                return;
            }
            base.characters(chars, locationId, properties);
        }
    }
}
