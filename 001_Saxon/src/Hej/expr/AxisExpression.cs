namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>
    /// An axis step such as <c>child::a</c>: the nodes on one axis of the context node that satisfy
    /// a node test (a null test selects every node on the axis).
    /// </summary>
    public class AxisExpression : Expression
    {
        public override string getStreamerName() => "AxisExpression";

        private readonly int axis;
        private readonly NodeTest test;
        private ItemType itemType;

        public AxisExpression(int axis, NodeTest nodeTest)
        {
            this.axis = axis;
            test = nodeTest;
        }

        public int getAxis() => axis;

        public NodeTest getNodeTest() => test;

        public override string getExpressionName() => "axisStep";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("ax", AxisInfo.axisName[axis]), ("nt", test == null ? "node()" : test.getItemType().toExportString())});

        /// <summary>
        /// Checks the static context item: absent (XPDY0002) or known not to be a node (XPTY0020) is a
        /// static error, and a step that can select nothing from the known node kind is an empty sequence.
        /// </summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            ItemType contextType = contextInfo.getItemType();
            // An ErrorType static context type stands for an absent context item.
            if (contextType is ErrorType)
            {
                throw staticError("The context item for axis step " + toShortString() + " is absent", "XPDY0002");
            }
            UType kinds = contextType.getUType();
            // If no possible context type is a node, the step can never be evaluated, so this is a
            // static error rather than a dynamic one.
            if (!kinds.overlaps(UType.XNODE))
            {
                throw staticError("The context item for axis step " + toShortString() + " is not a node", "XPTY0020");
            }
            // A step that the context node kind makes always empty, such as child:: from an
            // attribute, is replaced by an empty-sequence literal.
            if (contextType is NodeKindType nk && AxisInfo.isAlwaysEmpty(axis, nk.getPrimitiveType()))
            {
                return Literal.makeEmptySequence();
            }
            // The schema check is made only when the context is statically known to be a node
            // type.
            Expression result = contextType is XNodeType ? visitor.obtainOptimizer().checkAxisExprAgainstSchema(this, visitor, contextInfo, true) : this;
            // without a schema, attributes are untyped, and so are elements unless XQuery constructs them as xs:anyType
            StaticContext env = visitor.getStaticContext();
            // The narrowing applies only with no schema awareness and no imported schemas. It
            // covers an element typed xs:anyType, unless the query's construction mode is
            // preserve, and an attribute typed xs:anySimpleType.
            if (env?.getPackageData() is PackageData pd && !pd.isSchemaAware() && pd.getImportedSchemata().Count == 0 && getItemType() is XNodeType t
                && (t.getPrimitiveType() == Type.ELEMENT ? t.getContentType() == AnyType.INSTANCE && (env as query.QueryModule)?.getConstructionMode() != lib.Validation.PRESERVE
                    : t.getPrimitiveType() == Type.ATTRIBUTE && t.getContentType() == AnySimpleType.INSTANCE))
            {
                // The name test is kept, but nillability is kept only for elements.
                itemType = new NamedXNodeType(t.getPrimitiveType(), t.getQNameTest(), t.getPrimitiveType() == Type.ELEMENT ? Untyped.INSTANCE
                    : (SchemaType)BuiltInAtomicType.UNTYPED_ATOMIC, t.isNillable() && t.getPrimitiveType() == Type.ELEMENT, env.getConfiguration());
            }
            return result;
        }

        private XPathException staticError(string message, string code)
        {
            XPathException err = new XPathException(message, code, getLocation());
            err.setIsStaticError(true);
            return err;
        }

        /// <summary>Narrows the static type of the selected nodes, as found from a schema.</summary>
        public void setItemType(ItemType type)
        {
            itemType = type;
        }

        public override ItemType getItemType()
        {
            // An explicitly set type, from a schema or the untyped narrowing above, overrides the
            // type of the node test.
            if (itemType != null)
            {
                return itemType;
            }
            if (test != null)
            {
                return test.getItemType();
            }
            // With no node test, attribute and namespace axes yield only their own node kind, and
            // every other axis may yield any node.
            return axis == AxisInfo.ATTRIBUTE ? NodeKindType.ATTRIBUTE
                : axis == AxisInfo.NAMESPACE ? NodeKindType.NAMESPACE : AnyXNodeType.getInstance();
        }

        public override UType getStaticUType(UType contextItemType) => getItemType().getUType();

        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_CONTEXT_ITEM;

        protected internal override int computeCardinality()
        {
            // Self and parent yield at most one node whatever the test.
            if (axis == AxisInfo.SELF || axis == AxisInfo.PARENT)
            {
                return StaticProperty.ALLOWS_ZERO_OR_ONE;
            }
            // Attribute names are unique on an element, so a named attribute test selects at most
            // one node.
            if (axis == AxisInfo.ATTRIBUTE && test is NamedXNodeType)
            {
                return StaticProperty.ALLOWS_ZERO_OR_ONE;
            }
            return StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        protected internal override int computeSpecialProperties()
        {
            int p = StaticProperty.CONTEXT_DOCUMENT_NODESET | StaticProperty.SINGLE_DOCUMENT_NODESET | StaticProperty.NO_NODES_NEWLY_CREATED;
            // Forward axes deliver nodes in document order, and reverse axes in reverse document
            // order.
            p |= AxisInfo.isForwards[axis] ? StaticProperty.ORDERED_NODESET : StaticProperty.REVERSE_DOCUMENT_ORDER;
            // These axes never select a node together with one of its descendants.
            if (axis == AxisInfo.CHILD || axis == AxisInfo.ATTRIBUTE || axis == AxisInfo.NAMESPACE || axis == AxisInfo.SELF
                || axis == AxisInfo.PARENT || axis == AxisInfo.FOLLOWING_SIBLING || axis == AxisInfo.PRECEDING_SIBLING)
            {
                p |= StaticProperty.PEER_NODESET;
            }
            if (AxisInfo.isSubtreeAxis[axis])
            {
                p |= StaticProperty.SUBTREE_NODESET;
            }
            if (axis == AxisInfo.ATTRIBUTE || axis == AxisInfo.NAMESPACE)
            {
                p |= StaticProperty.ATTRIBUTE_NS_NODESET;
            }
            return p;
        }

        /// <summary>The nodes on the axis from the context node, in axis order (reverse axes run backwards).</summary>
        public override SequenceIterator iterate(XPathContext context)
        {
            Item item = context.getContextItem();
            // These run-time checks repeat the static ones for cases the static type could not
            // rule out.
            if (item == null)
            {
                throw new XPathException("The context item for axis step " + toShortString() + " is absent", "XPDY0002", context)
                    .withLocation(getLocation());
            }
            if (!(item is NodeInfo node))
            {
                throw new XPathException("The context item for axis step " + toShortString() + " is not a node", "XPTY0020", context)
                    .withLocation(getLocation());
            }
            return iterateAxis(node, axis, test, getLocation());
        }

        private static SequenceIterator iterateAxis(NodeInfo node, int axis, NodeTest test, Saxon.Hej.s9api.Location loc)
        {
            switch (axis)
            {
                case AxisInfo.ANCESTOR: return node.iterateAncestorAxis(test);
                case AxisInfo.ANCESTOR_OR_SELF: return node.iterateAncestorOrSelfAxis(test);
                case AxisInfo.ATTRIBUTE: return node.iterateAttributeAxis(test);
                case AxisInfo.CHILD: return node.iterateChildAxis(test);
                case AxisInfo.DESCENDANT: return node.iterateDescendantAxis(test);
                case AxisInfo.DESCENDANT_OR_SELF: return node.iterateDescendantOrSelfAxis(test);
                case AxisInfo.FOLLOWING: return node.iterateFollowingAxis(test);
                case AxisInfo.FOLLOWING_SIBLING: return node.iterateFollowingSiblingAxis(test);
                case AxisInfo.PARENT: return node.iterateParentAxis(test);
                case AxisInfo.NAMESPACE: return node.iterateNamespaceAxis(test);
                case AxisInfo.PRECEDING: return node.iteratePrecedingAxis(test);
                case AxisInfo.PRECEDING_SIBLING: return node.iteratePrecedingSiblingAxis(test);
                case AxisInfo.SELF: return node.iterateSelfAxis(test);
                case AxisInfo.FOLLOWING_OR_SELF: return node.iterateFollowingOrSelfAxis(test);
                case AxisInfo.FOLLOWING_SIBLING_OR_SELF: return node.iterateFollowingSiblingOrSelfAxis(test);
                case AxisInfo.PRECEDING_OR_SELF: return node.iteratePrecedingOrSelfAxis(test);
                case AxisInfo.PRECEDING_SIBLING_OR_SELF: return node.iteratePrecedingSiblingOrSelfAxis(test);
                default:
                    // Any axis code without a case here is a static error, XPST0010.
                    throw new XPathException("The " + AxisInfo.axisName[axis] + " axis is not supported", "XPST0010", loc);
            }
        }

        /// <summary>The pattern matching the nodes the step can select, whatever its origin.</summary>
        public override pattern.Pattern toPattern(Configuration config, bool is30) =>
            new pattern.NodeTestPattern(test ?? (axis == AxisInfo.ATTRIBUTE ? NodeKindType.ATTRIBUTE : axis == AxisInfo.NAMESPACE ? NodeKindType.NAMESPACE
                : axis == AxisInfo.SELF ? AnyXNodeType.getInstance() : MultipleNodeKindTest.CHILD_NODE));

        public override Expression copy(RebindingMap rebindings)
        {
            AxisExpression a2 = new AxisExpression(axis, test);
            // The copy keeps any narrowed item type.
            a2.itemType = itemType;
            ExpressionTool.copyLocationInfo(this, a2);
            return a2;
        }

        /// <summary>
        /// The narrowed item type is ignored, so two steps are equal when axis and node test are
        /// equal.
        /// </summary>
        public override bool Equals(object other) => other is AxisExpression a && a.axis == axis && Equals(a.test, test);

        /// <summary>
        /// A null test contributes 0, so child::node() hashes to the child axis code times 31.
        /// </summary>
        protected internal override int computeHashCode() => axis * 31 + (test == null ? 0 : test.GetHashCode());

        public override string toShortString() => AxisInfo.axisName[axis] + "::" + (test == null ? "node()" : test.ToString());

        public override string ToString() => toShortString();
    }
}
