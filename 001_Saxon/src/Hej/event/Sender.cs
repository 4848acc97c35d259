namespace Saxon.Hej.@event
{
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>Sends the document a Source supplies, as events, into a Receiver.</summary>
    public static class Sender
    {
        /// <summary>
        /// Deliver the source to the receiver, which is opened and closed. The receiver takes the
        /// source's system ID when it has one; null options mean the configuration's parse options, whose rule
        /// for stripping all or selected whitespace text nodes is applied unless the receiver is a stripper already.
        /// Options that name a schema and ask for strict, lax or by-type validation put a validator against it in front
        /// (callers name one past their licence check; the configuration's own parse options name none).
        /// Other Sources (a StreamSource, say) are made active by the configuration's resolveSource.
        /// </summary>
        public static void send(Source source, Receiver receiver, ParseOptions options)
        {
            Saxon.Hej.Configuration config = receiver.getPipelineConfiguration().getConfiguration();
            options ??= config.getParseOptions();
            ActiveSource active = source as ActiveSource ?? (source as NodeInfo)?.asActiveSource()
                ?? config.resolveSource(source, options, config);
            if (active == null)
            {
                throw new XPathException("A Source of class " + source.GetType().Name + " is not supported here");
            }
            if (source.getSystemId() != null)
            {
                receiver.setSystemId(source.getSystemId());
            }
            SpaceStrippingRule rule = options.getSpaceStrippingRule();
            if ((rule is AllElementsSpaceStrippingRule || rule is SelectedElementsSpaceStrippingRule) && !(receiver is Stripper))
            {
                receiver = new Stripper(rule, receiver);
            }
            if (options.getSchema() != null && options.getSchemaValidationMode() is Validation.STRICT or Validation.LAX or Validation.BY_TYPE)
            {
                receiver = config.addValidatorToPipeline(options, source.getSystemId(), receiver);
            }
            active.deliver(receiver, options);
        }
    }
}
