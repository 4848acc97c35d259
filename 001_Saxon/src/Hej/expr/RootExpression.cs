namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>The expression "/": the document node at the root of the tree containing the context node.</summary>
    public class RootExpression : Expression
    {
        public override string getStreamerName() => "RootExpression";

        public override string getExpressionName() => "root";

        /// <summary>An absent context item is the static error XPDY0002; one known not to be a node, XPTY0020.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            ItemType type = contextInfo.getItemType();
            // An ErrorType context gives XPDY0002, and a type that cannot overlap nodes gives
            // XPTY0020. A type that might be a node passes here and is checked again at run time.
            string code = type is ErrorType ? "XPDY0002" : !type.getUType().overlaps(UType.XNODE) ? "XPTY0020" : null;
            if (code != null)
            {
                XPathException err = new XPathException(code == "XPDY0002" ? "The context item for '/' is absent" : "The context item for '/' is not a node",
                    code, getLocation());
                // Flagged static so that it is reported when the expression is compiled.
                err.setIsStaticError(true);
                throw err;
            }
            return this;
        }

        public override ItemType getItemType() => NodeKindType.DOCUMENT;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        /// <summary>
        /// The result is one document node, the one containing the context node, and it is never
        /// newly created.
        /// </summary>
        protected internal override int computeSpecialProperties() =>
            StaticProperty.ORDERED_NODESET | StaticProperty.CONTEXT_DOCUMENT_NODESET | StaticProperty.SINGLE_DOCUMENT_NODESET
            | StaticProperty.NO_NODES_NEWLY_CREATED;

        /// <summary>
        /// With no operands, the dependence on the context document must be declared here.
        /// </summary>
        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_CONTEXT_DOCUMENT;

        /// <summary>XPDY0002 with no context item, XPTY0020 if it is not a node, XPDY0050 if its root is not a document node.</summary>
        public override Item evaluateItem(XPathContext context)
        {
            Item item = context.getContextItem();
            if (item == null)
            {
                throw new XPathException("The context item for '/' is absent", "XPDY0002", context).withLocation(getLocation());
            }
            if (!(item is NodeInfo node))
            {
                throw new XPathException("The context item for '/' is not a node", "XPTY0020", context).withLocation(getLocation());
            }
            NodeInfo root = node.getRoot();
            // A tree whose root is not a document, such as a parentless element, gives XPDY0050
            // rather than returning that root.
            if (root.getNodeKind() != Type.DOCUMENT)
            {
                throw new XPathException("The root of the tree containing the context item is not a document node", "XPDY0050", context)
                    .withLocation(getLocation());
            }
            return root;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            RootExpression r = new RootExpression();
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }

        /// <summary>
        /// The expression has no operands or state, so any two RootExpressions are equal; the fixed
        /// hash code keeps this consistent.
        /// </summary>
        public override bool Equals(object other) => other is RootExpression;

        protected internal override int computeHashCode() => "RootExpression".GetHashCode();

        public override string toShortString() => "(/)";

        public override string ToString() => "(/)";
    }
}
