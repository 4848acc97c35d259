namespace Saxon.Hej.type.gnode
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>The type <c>node()</c>: every node of the XML data model.</summary>
    public sealed class AnyXNodeType : XNodeType
    {
        /// <summary>
        /// Singleton; the constructor is private.
        /// </summary>
        private static readonly AnyXNodeType INSTANCE = new AnyXNodeType();

        private AnyXNodeType() { }

        public static AnyXNodeType getInstance() => INSTANCE;

        public override UType getUType() => UType.XNODE;

        /// <summary>
        /// Matches any NodeInfo, whatever its node kind.
        /// </summary>
        public override bool matches(Item item) => item is NodeInfo;

        public override int getPrimitiveType() => Type.NODE;

        /// <summary>
        /// The same default priority as the kind tests in NodeKindType.
        /// </summary>
        public override double getDefaultPriority() => -0.5;

        public override string getBasicAlphaCode() => "N";

        public override string ToString() => "node()";
    }
}
