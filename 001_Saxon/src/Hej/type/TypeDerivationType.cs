namespace Saxon.Hej.type
{
    /// <summary>The derivation methods named in final and block attributes, as bits of a set.</summary>
    public static class TypeDerivationType
    {
        public const int EMPTY = 0;
        public const int RESTRICTION = SchemaType.DERIVATION_RESTRICTION;
        public const int EXTENSION = SchemaType.DERIVATION_EXTENSION;
        public const int UNION = SchemaType.DERIVATION_UNION;
        public const int LIST = SchemaType.DERIVATION_LIST;
        public const int SUBSTITUTION = SchemaType.DERIVE_BY_SUBSTITUTION;
    }
}
