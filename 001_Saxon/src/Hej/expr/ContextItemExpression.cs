namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>The expression ".", returning the context item; XPDY0002 when the context item is absent.</summary>
    public class ContextItemExpression : Expression
    {
        public override string getStreamerName() => "ContextItemExpr";

        private ContextItemStaticInfo staticInfo;

        public override string getExpressionName() => "dot";

        /// <summary>The type of the context item as known at compile time; item() until type checking says more.</summary>
        public override ItemType getItemType() => staticInfo == null ? AnyItemType.getInstance() : staticInfo.getItemType();

        /// <summary>Records what is known statically about the context item.</summary>
        public void setStaticInfo(ContextItemStaticInfo info)
        {
            staticInfo = info;
        }

        /// <summary>Records the static context item type; a context known to hold no item (type error-type) is the static error XPDY0002.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            if (contextInfo.getItemType() is ErrorType)
            {
                XPathException err = new XPathException("The context item is absent at this point", "XPDY0002", getLocation());
                err.setIsStaticError(true);
                throw err;
            }
            setStaticInfo(contextInfo);
            return this;
        }

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        /// <summary>The context item is one node (if a node), so it is sorted, a peer set, in the context document and its own subtree, and never new.</summary>
        protected internal override int computeSpecialProperties()
        {
            return StaticProperty.CONTEXT_DOCUMENT_NODESET | StaticProperty.SINGLE_DOCUMENT_NODESET
                | StaticProperty.ORDERED_NODESET | StaticProperty.PEER_NODESET | StaticProperty.SUBTREE_NODESET
                | StaticProperty.NO_NODES_NEWLY_CREATED;
        }

        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_CONTEXT_ITEM;

        public override int getImplementationMethod() => EVALUATE_METHOD | ITERATE_METHOD;

        public override Item evaluateItem(XPathContext context)
        {
            Item item = context.getContextItem();
            if (item == null)
            {
                throw new XPathException("The context item is absent", "XPDY0002", context).withLocation(getLocation());
            }
            return item;
        }

        public override SequenceIterator iterate(XPathContext context) => SingletonIterator.makeIterator(evaluateItem(context));

        public override pattern.Pattern toPattern(Configuration config, bool is30) => pattern.AnchorPattern.getInstance();

        public override Expression copy(RebindingMap rebindings)
        {
            ContextItemExpression cie2 = new ContextItemExpression();
            cie2.staticInfo = staticInfo;
            ExpressionTool.copyLocationInfo(this, cie2);
            return cie2;
        }

        public override bool Equals(object other) => other is ContextItemExpression;

        protected internal override int computeHashCode() => "ContextItemExpression".GetHashCode();

        public override string toShortString() => ".";

        public override string ToString() => ".";
    }
}
