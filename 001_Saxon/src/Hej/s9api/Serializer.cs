namespace Saxon.Hej.s9api
{
    using System.IO;
    using Saxon.Ejava.util;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.serialize;

    /// <summary>
    /// A destination that serializes what it receives to a stream, a writer or a file. Output
    /// properties set here take precedence over those the producer (a stylesheet's xsl:output) supplies.
    /// </summary>
    public class Serializer : AbstractDestination
    {
        private readonly Processor processor;
        private readonly Properties properties = new Properties();
        private Result result;

        internal Serializer(Processor processor)
        {
            this.processor = processor;
        }

        /// <summary>Set a serialization parameter, named as in xsl:output (a Clark name for one in a namespace).</summary>
        public void setOutputProperty(string name, string value)
        {
            properties.setProperty(name, processor.getUnderlyingConfiguration().getSerializerFactory().checkOutputProperty(name, value));
        }

        public void setOutputStream(Stream stream)
        {
            result = new StreamResult(stream);
        }

        /// <summary>Write to the writer, which is flushed but not closed at the end.</summary>
        public void setOutputWriter(TextWriter writer)
        {
            result = new StreamResult(writer);
        }

        public override Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params)
        {
            if (result == null)
            {
                throw new Saxon.Api.SaxonApiException("No output has been set for the serializer");
            }
            return processor.getUnderlyingConfiguration().getSerializerFactory().getReceiver(result, combine(@params), pipe);
        }

        /// <summary>The producer's serialization parameters (which may be null) overridden by those set here.</summary>
        internal SerializationProperties combine(SerializationProperties @params)
        {
            Properties merged = new Properties();
            if (@params != null)
            {
                merged.putAll(@params.getProperties());
            }
            merged.putAll(properties);
            return new SerializationProperties(merged, @params?.getCharacterMapIndex());
        }

        /// <summary>Nothing to release: the emitter flushes (or closes, for a file) its output when the events end.</summary>
        public override void close()
        {
        }
    }
}
