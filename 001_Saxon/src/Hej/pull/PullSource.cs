namespace Saxon.Hej.pull
{
    using Saxon.Ejavax.xml.transform;

    /// <summary>A Source whose document is read by pulling events from a <see cref="PullProvider"/>.</summary>
    public class PullSource : Source
    {
        private readonly PullProvider provider;
        private string systemId;

        public PullSource(PullProvider provider)
        {
            this.provider = provider;
        }

        public PullProvider getPullProvider() => provider;

        public string getSystemId() => systemId;

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }
    }
}
