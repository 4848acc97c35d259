namespace Saxon.Hej.value
{
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>An xs:untypedAtomic value: the typed value of an unvalidated node.</summary>
    public class UntypedAtomicValue : StringValue
    {
        public UntypedAtomicValue(UnicodeString value) : base(value, BuiltInAtomicType.UNTYPED_ATOMIC) { }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.UNTYPED_ATOMIC;

        /// <summary>
        /// The requested label is ignored, so the copy stays xs:untypedAtomic.
        /// </summary>
        public override AtomicValue copyAsSubType(AtomicType typeLabel) => new UntypedAtomicValue(value);

        public override bool isUntypedAtomic() => true;
    }
}
