namespace Saxon.Hej.type
{
    using Saxon.Hej.om;

    /// <summary>The type xs:untyped: the type annotation of elements that have not been validated.</summary>
    public sealed class Untyped : BuiltInComplexType
    {
        /// <summary>
        /// Singleton; the constructor is private.
        /// </summary>
        public static readonly Untyped INSTANCE = new Untyped();

        private Untyped() { }

        public static Untyped getInstance() => INSTANCE;

        public override string getName() => "untyped";

        public override int getFingerprint() => StandardNames.XS_UNTYPED;

        public override bool isRestricted() => true;

        public override SchemaType getBaseType() => AnyType.INSTANCE;

        /// <summary>
        /// Every attribute of an untyped element is xs:untypedAtomic, whatever its name or the
        /// schema.
        /// </summary>
        public override SimpleType getAttributeUseType(StructuredQName attributeName, Schema schema) => BuiltInAtomicType.UNTYPED_ATOMIC;
    }
}
