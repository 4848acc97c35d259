namespace Saxon.Hej.s9api
{
    using Saxon.Hej.@event;
    using Saxon.Hej.serialize;

    /// <summary>
    /// Somewhere the output of a query, transformation or validation can be sent: it supplies a
    /// Receiver for the events and is closed when the output is complete.
    /// </summary>
    public interface Destination
    {
        /// <summary>The receiver to which the output is written, built for this pipeline and these serialization properties.</summary>
        Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params);

        /// <summary>Register an action to run when the destination is closed.</summary>
        void onClose(Action listener);

        /// <summary>Run every action registered by <see cref="onClose"/>.</summary>
        void closeAndNotify();

        /// <summary>Release resources held by the destination.</summary>
        void close();
    }
}
