namespace Saxon.Callbacks
{
    using Saxon.Hej;
    using Saxon.Hej.trans;

    /// <summary>The standard handling of xsl:message output: the text of each message is written to the configuration's logger.</summary>
    public class StandardMessageHandler
    {
        private readonly Configuration config;

        public StandardMessageHandler(Configuration config)
        {
            this.config = config;
        }

        public void accept(Message message)
        {
            config.getLogger().info(message.getStringValue());
        }
    }
}
