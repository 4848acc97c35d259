namespace Saxon.Hej.type
{
    /// <summary>An element declaration in a schema.</summary>
    public interface IElementDecl : SchemaComponent
    {
        /// <summary>Bits of the block property: the derivations and substitutions blocked for the element.</summary>
        public const int BLOCK_EXTENSION = SchemaType.DERIVATION_EXTENSION;
        public const int BLOCK_RESTRICTION = SchemaType.DERIVATION_RESTRICTION;
        public const int BLOCK_SUBSTITUTION = SchemaType.DERIVE_BY_SUBSTITUTION;

        /// <summary>The declared type of the element.</summary>
        SchemaType getType();
    }
}
