namespace Saxon.Hej.type
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>The item type function(*), which matches every function item, including maps and arrays.</summary>
    public sealed class AnyFunctionType : FunctionItemType
    {
        public static readonly AnyFunctionType INSTANCE = new AnyFunctionType();

        private AnyFunctionType() { }

        public static AnyFunctionType getInstance() => INSTANCE;

        public Genre getGenre() => Genre.FUNCTION;

        public UType getUType() => UType.FUNCTION_ITEMS;

        public bool isAtomicType() => false;

        public bool isPlainType() => false;

        public bool matches(Item item) => item is FunctionItem;

        /// <summary>Arrays are instances too and atomize to their members, so any atomic type may result.</summary>
        public PlainType getAtomizedItemType() => BuiltInAtomicType.ANY_ATOMIC;

        public ItemType getPrimitiveItemType() => this;

        /// <summary>Function types are not derived from a named type, so there is no fingerprint: -1.</summary>
        public int getPrimitiveType() => -1;

        public double getDefaultPriority() => -0.5;

        public string getBasicAlphaCode() => "F";

        public string toExportString() => "function(*)";

        /// <summary>Null: a function of any arity matches.</summary>
        public SequenceType[] getArgumentTypes() => null;

        public SequenceType getResultType() => SequenceType.ANY_SEQUENCE;

        public override string ToString() => "function(*)";
    }
}
