namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Interface supporting serialization of a schema component in an SCM file
    /// </summary>
    public interface SerializableSchemaComponent
    {
        /// <summary>
        /// Serialize the component using a supplied SchemaModelSerializer
        /// </summary>
        /// <param name="serializer">the SchemaModelSerializer</param>
        void serialize(SchemaModelSerializer serializer);
    }
}
