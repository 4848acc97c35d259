namespace Saxon.Hej.type.coercion
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.s9api;
    using Saxon.Hej.value;

    /// <summary>What a coercion needs besides the value: the required type, the configuration, the role for messages, and a location.</summary>
    public sealed class CoercionRequest
    {
        private readonly SequenceType requiredType;
        private readonly Configuration config;
        private readonly Supplier<RoleDiagnostic> role;
        private readonly Location location;

        public CoercionRequest(SequenceType requiredType, Configuration config, Supplier<RoleDiagnostic> role, Location location)
        {
            this.requiredType = requiredType;
            this.config = config;
            this.role = role;
            this.location = location;
        }

        public SequenceType getRequiredType() => requiredType;

        public Configuration getConfiguration() => config;

        public Supplier<RoleDiagnostic> getRole() => role;

        public Location getLocation() => location;

        /// <summary>The type error (XPTY0004, or the role's code) for an item that cannot be coerced to the required item type.</summary>
        public trans.XPathException typeError(ItemType required, om.Item item)
        {
            RoleDiagnostic r = role();
            return new trans.XPathException(r.composeErrorMessage(required, item, config.getTypeHierarchy()), r.getErrorCode(), location).asTypeError();
        }
    }
}
