namespace Saxon.Hej.type
{
    using Saxon.Hej.om;

    /// <summary>A compiled schema: the global element and attribute declarations and types that validation and schema-aware queries use.</summary>
    public interface Schema
    {
        IElementDecl getElementDecl(int fingerprint);

        IElementDecl getElementDecl(StructuredQName name);

        IAttributeDecl getAttributeDecl(int fingerprint);

        IAttributeDecl getAttributeDecl(StructuredQName name);
    }
}
