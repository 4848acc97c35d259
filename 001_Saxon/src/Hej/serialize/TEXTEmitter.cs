namespace Saxon.Hej.serialize
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// The text output method: writes the text content only, without escaping; markup, comments
    /// and processing instructions are dropped.
    /// </summary>
    public class TEXTEmitter : XMLEmitter
    {
        protected override void openDocument()
        {
            // Marks output as started without writing an XML declaration.
            started = true;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            started = true;
            // Text with escaping disabled is written exactly as given, with no encoding check.
            if (ReceiverOption.contains(properties, ReceiverOption.DISABLE_ESCAPING))
            {
                writer.write(chars.ToString());
                return;
            }
            // Text output cannot use character references, so a character missing from the
            // encoding fails with SERE0008.
            checkEncodable(chars, "text output");
            for (long i = 0; i < chars.length(); i++)
            {
                int c = chars.codePointAt(i);
                // Zero code points are dropped; the XML emitter uses them as markers in
                // character-map output.
                if (c != 0)
                {
                    writer.writeCodePoint(c);
                }
            }
        }

        /// <summary>
        /// Element, comment and processing-instruction events write nothing, leaving only text in
        /// the output.
        /// </summary>
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
        }

        public override void endElement()
        {
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
        }
    }
}
