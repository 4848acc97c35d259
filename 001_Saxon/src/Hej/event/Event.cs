namespace Saxon.Hej.@event
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>A push event held back, to be sent to a receiver later.</summary>
    public abstract class Event
    {
        /// <summary>Send the event to a receiver.</summary>
        public abstract void replay(Receiver @out);

        /// <summary>A startElement event.</summary>
        public class StartElement : Event
        {
            private readonly NodeName name;
            private readonly SchemaType type;
            private readonly AttributeMap attributes;
            private readonly NamespaceMap namespaces;
            private readonly Location location;
            private readonly int properties;

            public StartElement(NodeName name, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
            {
                this.name = name;
                this.type = type;
                this.attributes = attributes;
                this.namespaces = namespaces;
                this.location = location;
                this.properties = properties;
            }

            public int getProperties() => properties;

            public override void replay(Receiver @out) => replay(@out, properties);

            /// <summary>Send the event with other properties than those it was held with.</summary>
            public void replay(Receiver @out, int properties) => @out.startElement(name, type, attributes, namespaces, location, properties);
        }
    }
}
