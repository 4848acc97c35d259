namespace Saxon.Hej.pull
{
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;

    /// <summary>A Source whose document is read by pulling events from a <see cref="PullProvider"/>.</summary>
    public class PullSource : ActiveSource
    {
        private readonly PullProvider provider;
        private string systemId;

        public PullSource(PullProvider provider)
        {
            this.provider = provider;
        }

        public string getSystemId() => systemId;

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        /// <summary>Pull all the events and push them to the receiver, whose pipeline the provider shares if it has none.</summary>
        public void deliver(Receiver receiver, ParseOptions options)
        {
            if (provider.getPipelineConfiguration() == null)
            {
                provider.setPipelineConfiguration(receiver.getPipelineConfiguration());
            }
            new PullPushCopier(provider, receiver).copy();
        }
    }
}
