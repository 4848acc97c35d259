namespace Saxon.Hej.type
{
    using Saxon.Hej.om;

    /// <summary>The type xs:anyType: the root of the type hierarchy, allowing any attributes and any mixed content.</summary>
    public sealed class AnyType : BuiltInComplexType
    {
        public static readonly AnyType INSTANCE = new AnyType();

        private AnyType() { }

        public static AnyType getInstance() => INSTANCE;

        public override string getName() => "anyType";

        public override int getFingerprint() => StandardNames.XS_ANY_TYPE;

        public override bool isRestricted() => false;

        public override SchemaType getBaseType() => null;

        public override SimpleType getAttributeUseType(StructuredQName attributeName, Schema schema) => AnySimpleType.INSTANCE;
    }
}
