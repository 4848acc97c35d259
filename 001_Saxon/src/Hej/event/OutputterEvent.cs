namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>A recorded outputter event, which can be replayed to an outputter later.</summary>
    public abstract class OutputterEvent
    {
        /// <summary>Send this event to an outputter.</summary>
        public abstract void replay(Outputter @out);

        public sealed class StartDocument : OutputterEvent
        {
            private readonly int properties;

            public StartDocument(int properties)
            {
                this.properties = properties;
            }

            public override void replay(Outputter @out) => @out.startDocument(properties);
        }

        /// <summary>
        /// This carries no data. It closes whatever level is innermost when replayed, so start and
        /// end events must be replayed as balanced pairs.
        /// </summary>
        public sealed class EndDocument : OutputterEvent
        {
            public override void replay(Outputter @out) => @out.endDocument();
        }

        /// <summary>
        /// This is the decomposed start tag. Attribute and Namespace events must come after it and
        /// before content, or ComplexContentOutputter rejects them.
        /// </summary>
        public sealed class StartElement : OutputterEvent
        {
            private readonly NodeName name;
            private readonly SchemaType type;
            private readonly Location location;
            private readonly int properties;

            public StartElement(NodeName name, SchemaType type, Location location, int properties)
            {
                this.name = name;
                this.type = type;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) => @out.startElement(name, type, location, properties);
        }

        /// <summary>
        /// A later Attribute of the same name replaces an earlier one unless REJECT_DUPLICATES is
        /// set, so order matters.
        /// </summary>
        public sealed class Attribute : OutputterEvent
        {
            private readonly NodeName name;
            private readonly SimpleType type;
            private readonly string value;
            private readonly Location location;
            private readonly int properties;

            public Attribute(NodeName name, SimpleType type, string value, Location location, int properties)
            {
                this.name = name;
                this.type = type;
                this.value = value;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) => @out.attribute(name, type, value, location, properties);
        }

        /// <summary>
        /// An empty URI undeclares the default namespace; the xml prefix is ignored by
        /// ComplexContentOutputter.
        /// </summary>
        public sealed class Namespace : OutputterEvent
        {
            private readonly string prefix;
            private readonly NamespaceUri uri;
            private readonly int properties;

            public Namespace(string prefix, NamespaceUri uri, int properties)
            {
                this.prefix = prefix;
                this.uri = uri;
                this.properties = properties;
            }

            public override void replay(Outputter @out) => @out.@namespace(prefix, uri, properties);
        }

        /// <summary>
        /// This ends the start tag explicitly. Without it, ComplexContentOutputter still ends the
        /// tag at the next content or end event.
        /// </summary>
        public sealed class StartContent : OutputterEvent
        {
            public override void replay(Outputter @out) => @out.startContent();
        }

        public sealed class EndElement : OutputterEvent
        {
            public override void replay(Outputter @out) => @out.endElement();
        }

        /// <summary>
        /// Empty content produces no text in ComplexContentOutputter, but it still ends a run of
        /// atomic values.
        /// </summary>
        public sealed class Text : OutputterEvent
        {
            private readonly UnicodeString content;
            private readonly Location location;
            private readonly int properties;

            public Text(UnicodeString content, Location location, int properties)
            {
                this.content = content;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) => @out.characters(content, location, properties);
        }

        public sealed class ProcessingInstruction : OutputterEvent
        {
            private readonly string name;
            private readonly UnicodeString content;
            private readonly Location location;
            private readonly int properties;

            public ProcessingInstruction(string name, UnicodeString content, Location location, int properties)
            {
                this.name = name;
                this.content = content;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) => @out.processingInstruction(name, content, location, properties);
        }

        public sealed class Comment : OutputterEvent
        {
            private readonly UnicodeString content;
            private readonly Location location;
            private readonly int properties;

            public Comment(UnicodeString content, Location location, int properties)
            {
                this.content = content;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) => @out.comment(content, location, properties);
        }

        /// <summary>
        /// An appended atomic value is spaced from one just before it, and an attribute or
        /// namespace node joins the pending element, as the outputter decides at replay time.
        /// </summary>
        public sealed class Append : OutputterEvent
        {
            private readonly Item item;
            private readonly Location location;
            private readonly int properties;

            public Append(Item item, Location location, int properties)
            {
                this.item = item;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) => @out.append(item, location, properties);
        }
    }
}
