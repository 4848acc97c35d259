namespace Saxon.Hej.type
{
    /// <summary>
    /// A compiled schema: the type and declaration components that schema-aware processing uses.
    /// The base edition compiles no schemas (schema processing is licensed); the editions that do
    /// implement this type.
    /// </summary>
    public interface Schema
    {
    }
}
