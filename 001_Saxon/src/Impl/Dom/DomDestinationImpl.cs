namespace Saxon.Impl.Dom {
    public class DomDestinationImpl : Saxon.Hej.s9api.AbstractDestination
    {

        private readonly DomBuilder builder;

        public DomDestinationImpl(DomBuilder builder)
        {
            this.builder = builder;
        }

        public override Saxon.Hej.@event.Receiver getReceiver(Saxon.Hej.@event.PipelineConfiguration pipe, Saxon.Hej.serialize.SerializationProperties @params)
        {
            // The pipeline must be set before events arrive, since getConfiguration reads it. The
            // builder is wrapped by a NamespaceDifferencer, which is in turn wrapped by the
            // sequence normalizer from the serialization parameters.
            builder.setPipelineConfiguration(pipe);
            return @params.makeSequenceNormalizer(new Saxon.Hej.@event.NamespaceDifferencer(builder, new Ejava.util.Properties()));
        }

        /// <summary>
        /// Nothing to release here; the built document stays available from the builder.
        /// </summary>
        public override void close()
        {
            // no action.
        }

    }

}
