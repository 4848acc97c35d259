namespace Saxon.Hej.ma.jnode
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>The type jnode(): every node of a JSON tree.</summary>
    public class AnyJNodeType : GNodeType
    {
        /// <summary>
        /// The protected constructor lets RootJNodeType derive from this type; other callers share
        /// this instance.
        /// </summary>
        private static readonly AnyJNodeType INSTANCE = new AnyJNodeType();

        protected AnyJNodeType() { }

        public static AnyJNodeType getInstance() => INSTANCE;

        public override Genre getGenre() => Genre.JNODE;

        public override UType getUType() => UType.JNODE;

        public override bool matches(Item item) => item is JNode;

        public override int getPrimitiveType() => Type.NODE;

        /// <summary>
        /// -0.5 puts jnode() below more specific JNode tests such as the root type, which has
        /// priority 0.
        /// </summary>
        public override double getDefaultPriority() => -0.5;

        public override string getBasicAlphaCode() => "J";

        public override string ToString() => "jnode()";
    }
}
