namespace Saxon.Hej.pattern.nodetest
{
    using Saxon.Hej.om;

    /// <summary>A test that matches nodes against a global declaration in a schema (schema-element(), schema-attribute()).</summary>
    public interface SchemaNodeTest
    {
        /// <summary>The name of the declaration.</summary>
        StructuredQName getNodeName();
    }
}
