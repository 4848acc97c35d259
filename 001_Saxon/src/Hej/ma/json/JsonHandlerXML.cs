namespace Saxon.Hej.ma.json
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// Builds the XML representation of JSON text, as json-to-xml returns it: a document whose elements
    /// (map, array, string, number, boolean, null) are in the fn: namespace, with key, escaped-key and escaped attributes.
    /// </summary>
    public class JsonHandlerXML : JsonHandler
    {
        /// <summary>
        /// fn is bound as the default namespace, so the elements carry no prefix.
        /// </summary>
        private static readonly NamespaceMap NAMESPACES = NamespaceMap.of("", NamespaceUri.FN);

        private readonly Builder builder;
        /// <summary>
        /// Attributes wait here until the next element is started: setKey and writeString add them,
        /// and start consumes them.
        /// </summary>
        private readonly List<AttributeInfo> attributes = new List<AttributeInfo>();

        public JsonHandlerXML(XPathContext context)
        {
            // The document is opened here and closed only in getResult, so getResult must come
            // once, after the last event.
            builder = context.getController().makeBuilder();
            builder.open();
            builder.startDocument(0);
        }

        private void attribute(string name, string value)
        {
            attributes.Add(new AttributeInfo(new NoNamespaceName(name), BuiltInAtomicType.UNTYPED_ATOMIC, value, Loc.NONE, ReceiverOption.NONE));
        }

        private void start(string name)
        {
            builder.startElement(new FingerprintedQName("", NamespaceUri.FN, name), Untyped.INSTANCE, SmallAttributeMap.of(attributes), NAMESPACES, Loc.NONE, 0);
            // Clearing here stops the key of one value from landing on the element that follows
            // it.
            attributes.Clear();
        }

        private void leaf(string name, string content)
        {
            start(name);
            // Empty content adds no text node: null becomes an empty null element, and so does an
            // empty string for its string element.
            if (content.Length > 0)
            {
                builder.characters(StringView.of(content), Loc.NONE, 0);
            }
            builder.endElement();
        }

        public void startArray() => start("array");

        public void endArray() => builder.endElement();

        public void startMap() => start("map");

        public void endMap() => builder.endElement();

        /// <summary>
        /// The key attributes go on whichever element starts next, whether that is a leaf or a
        /// nested map or array.
        /// </summary>
        public void setKey(string key, bool escaped)
        {
            attribute("key", key);
            if (escaped)
            {
                attribute("escaped-key", "true");
            }
        }

        public void writeString(string s, bool escaped)
        {
            if (escaped)
            {
                attribute("escaped", "true");
            }
            leaf("string", s);
        }

        /// <summary>
        /// The number element keeps the JSON lexical form, not the double, so 1.0 stays 1.0.
        /// </summary>
        public void writeNumeric(string lexical, double d) => leaf("number", lexical);

        public void writeBoolean(bool b) => leaf("boolean", b ? "true" : "false");

        public void writeNull() => leaf("null", "");

        public Item getResult()
        {
            builder.endDocument();
            builder.close();
            return builder.getCurrentRoot();
        }
    }
}
