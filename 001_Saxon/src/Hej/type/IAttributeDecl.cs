namespace Saxon.Hej.type
{
    /// <summary>An attribute declaration in a schema.</summary>
    public interface IAttributeDecl : SchemaComponent
    {
    }
}
