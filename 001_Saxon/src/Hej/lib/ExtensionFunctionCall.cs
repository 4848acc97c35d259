namespace Saxon.Hej.lib
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>The implementation of the calls on an integrated extension function.</summary>
    public abstract class ExtensionFunctionCall : Callable
    {
        private ExtensionFunctionDefinition definition;

        public void setDefinition(ExtensionFunctionDefinition definition)
        {
            this.definition = definition;
        }

        public ExtensionFunctionDefinition getDefinition() => definition;

        public abstract Sequence call(XPathContext context, Sequence[] arguments);

        /// <summary>An implementation for use when the call is streamed, or null if there is none.</summary>
        public virtual object getStreamingImplementation() => null;
    }
}
