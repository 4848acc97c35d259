namespace Saxon.Hej.type.gnode
{
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type;

    /// <summary>
    /// An item type whose instances are nodes (XML nodes or other tree nodes). Every such type can
    /// serve as the node test of an axis step: a node passes the test if it is an instance.
    /// </summary>
    public abstract class GNodeType : ItemType, NodeTest
    {
        public abstract Genre getGenre();

        public abstract UType getUType();

        public bool isAtomicType() => false;

        public bool isPlainType() => false;

        public abstract bool matches(Item item);

        public virtual ItemType getPrimitiveItemType() => this;

        public virtual PlainType getAtomizedItemType() => BuiltInAtomicType.ANY_ATOMIC;

        public abstract int getPrimitiveType();

        public abstract double getDefaultPriority();

        public abstract string getBasicAlphaCode();

        public virtual string toExportString() => ToString();

        public ItemType getItemType() => this;

        public virtual QNameTest getQNameTest() => AnyQNameTest.getInstance();

        /// <summary>The type annotation the matched nodes must have (xs:anyType if unconstrained).</summary>
        public virtual SchemaType getContentType() => AnyType.INSTANCE;

        public bool test(GNode node) => matches(node);
    }
}
