namespace Saxon.Hej.s9api
{
    using Saxon.Hej.type;

    /// <summary>
    /// A compiled schema, as made by a schema manager. Schemas are a licensed feature: the base
    /// edition makes none, and refuses schema-aware compilation through its licence check.
    /// </summary>
    public abstract class XsdSchema
    {
        /// <summary>The engine's schema object.</summary>
        public abstract Schema getUnderlyingSchema();

        public Schema UnderlyingSchema => getUnderlyingSchema();

        /// <summary>The union of this schema with another.</summary>
        public abstract XsdSchema combine(XsdSchema other);

        /// <summary>Write the schema components in exported form to the destination.</summary>
        public abstract void exportComponents(Destination destination);

        /// <summary>A new validator for instance documents against this schema.</summary>
        public abstract SchemaValidator newValidator();
    }
}
