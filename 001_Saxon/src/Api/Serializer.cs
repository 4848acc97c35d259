namespace Saxon.Api
{
    using System.IO;
    using Destination = Saxon.Hej.s9api.Destination;

    /// <summary>
    /// A destination that writes the result as text (XML, HTML, text, JSON...) to a stream, a writer or
    /// a file, as the serialization parameters say. Make one with <see cref="Processor.NewSerializer(TextWriter)"/>.
    /// </summary>
    public class Serializer : IDestination
    {
        private readonly Saxon.Hej.s9api.Serializer serializer;

        internal Serializer(Saxon.Hej.s9api.Serializer serializer)
        {
            this.serializer = serializer;
        }

        /// <summary>Set a serialization parameter (for example <c>indent</c> or <c>method</c>), overriding the stylesheet's xsl:output.</summary>
        public void SetOutputProperty(QName name, string value)
        {
            serializer.setOutputProperty(name.Uri.Length == 0 ? name.LocalName : name.ClarkName, value);
        }

        public void SetOutputStream(Stream stream) => serializer.setOutputStream(stream);

        public void SetOutputWriter(TextWriter writer) => serializer.setOutputWriter(writer);

        public Destination UnderlyingDestination => serializer;

        public void OnClose(System.Action action) => serializer.onClose(new Saxon.Hej.s9api.Action(action.Invoke));
    }
}
