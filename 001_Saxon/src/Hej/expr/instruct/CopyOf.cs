namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Type = Saxon.Hej.type.Type;

    /// <summary>xsl:copy-of: a deep copy of each item selected (nodes with all their descendants; other items as they are).</summary>
    public class CopyOf : Instruction
    {
        private readonly Operand selectOp;
        private readonly bool copyNamespaces;
        private readonly int validation;
        private readonly SchemaType schemaType;
        private readonly bool rejectDuplicateAttributes;
        private bool copyForUpdate;
        private bool copyAccumulators;

        public CopyOf(Expression select, bool copyNamespaces, int validation, SchemaType schemaType, bool rejectDuplicateAttributes)
        {
            // The select is absorbed: every item selected is consumed in full to make the copy.
            selectOp = new Operand(this, select, new OperandRole(0, OperandUsage.ABSORPTION));
            this.copyNamespaces = copyNamespaces;
            this.validation = validation;
            this.schemaType = schemaType;
            this.rejectDuplicateAttributes = rejectDuplicateAttributes;
        }

        public override string getExpressionName() => "copyOf";

        public override string getStreamerName() => "CopyOf";

        public Expression getSelect() => selectOp.getChildExpression();

        public bool isCopyNamespaces() => copyNamespaces;

        public int getValidationAction() => validation;

        public SchemaType getSchemaType() => schemaType;

        /// <summary>Note that the copy is made for an update (the copies must be mutable).</summary>
        public void setCopyForUpdate(bool forUpdate)
        {
            // If set, iterate builds each copy as a linked tree instead of the controller's usual
            // tree.
            copyForUpdate = forUpdate;
        }

        /// <summary>True if the copies keep the accumulator values of the nodes copied (copy-accumulators="yes").</summary>
        public bool isCopyAccumulators() => copyAccumulators;

        public void setCopyAccumulators(bool copy)
        {
            copyAccumulators = copy;
        }

        /// <summary>
        /// The type annotation of the copy of an attribute, as the validation of a copy asks: the type, if one is
        /// given, which the value must be valid for (XTTE1555); else by the global declaration in the schema (STRICT
        /// or LAX); untypedAtomic for STRIP, the attribute's own for PRESERVE.
        /// </summary>
        public static SchemaType validateAttribute(Schema schema, NodeInfo attribute, SimpleType type, int validation, XPathContext context)
        {
            if (type != null)
            {
                // The parent's namespaces resolve any prefixes in the value; an attribute with no
                // parent uses a dummy resolver instead.
                NamespaceResolver resolver = (NamespaceResolver)((NodeInfo)attribute.getParent())?.getAllNamespaces() ?? DummyNamespaceResolver.INSTANCE;
                ValidationFailure failure = type.validateContent(attribute.getUnicodeStringValue(), resolver, context.getConfiguration().getConversionRules());
                if (failure != null)
                {
                    throw new XPathException("Attribute " + attribute.getDisplayName() + " is not valid for the type " + type.getDescription()
                        + ": " + failure.getMessage(), "XTTE1555");
                }
                // An explicit type takes precedence over the validation mode; a value that is not
                // valid raises XTTE1555.
                return type;
            }
            switch (validation)
            {
                case Validation.PRESERVE:
                    return attribute.getSchemaType();
                case Validation.STRICT:
                case Validation.LAX:
                    // Without a schema, strict validation fails with XTTE1510, while lax falls
                    // back to untypedAtomic.
                    if (schema != null)
                    {
                        return schema.validateAttribute(attribute.getQName(), attribute.getUnicodeStringValue(), validation);
                    }
                    if (validation == Validation.STRICT)
                    {
                        throw new XPathException("No schema is available to validate attribute " + attribute.getDisplayName(), "XTTE1510");
                    }
                    return BuiltInAtomicType.UNTYPED_ATOMIC;
                // This covers strip, and by-type validation when no simple type was given.
                default:
                    return BuiltInAtomicType.UNTYPED_ATOMIC;
            }
        }

        public override IEnumerable<Operand> operands() => operandList(selectOp);

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("flags", (copyNamespaces ? "c" : "") + (rejectDuplicateAttributes ? "d" : "")), ("validation", validation.ToString())}, ("select", selectOp.getChildExpression()));

        /// <summary>
        /// If the select can only yield atomic values or functions, no new nodes are made.
        /// </summary>
        public override bool mayCreateNewNodes() => !getSelect().getItemType().getUType().intersection(UType.XNODE).Equals(UType.VOID);

        public override ItemType getItemType() => getSelect().getItemType();

        /// <summary>
        /// One copy per item selected, so the cardinality matches the select.
        /// </summary>
        protected internal override int computeCardinality() => getSelect().getCardinality();

        public override void process(Outputter output, XPathContext context)
        {
            // These options apply both to plain appends and to validated attributes.
            int props = (copyNamespaces ? ReceiverOption.ALL_NAMESPACES : ReceiverOption.NONE)
                | (rejectDuplicateAttributes ? ReceiverOption.REJECT_DUPLICATES : ReceiverOption.NONE);
            SequenceIterator iter = getSelect().iterate(context);
            for (Item item; (item = iter.next()) != null;)
            {
                // Validation concerns only elements, documents and attributes; every other item
                // goes through the plain append below.
                if (isValidating() && item is NodeInfo node && node.getNodeKind() is Type.ELEMENT or Type.DOCUMENT or Type.ATTRIBUTE)
                {
                    if (node.getNodeKind() == Type.ATTRIBUTE)
                    {
                        output.attribute(NameOfNode.makeName(node), (SimpleType)validateAttribute(getRetainedStaticContext().getImportedSchema(), node, schemaType as SimpleType, validation, context),
                            node.getStringValue(), getLocation(), props);
                    }
                    else
                    {
                        // Elements and documents are copied through a validating pipeline built
                        // from the node's own name and base URI.
                        node.copy(validating(output, node), CopyOptions.TYPE_ANNOTATIONS | (copyNamespaces ? CopyOptions.ALL_NAMESPACES : 0), getLocation());
                    }
                    continue;
                }
                output.append(item, getLocation(), props);
            }
        }

        private bool isValidating() => validation is Validation.STRICT or Validation.LAX or Validation.BY_TYPE;

        private Outputter validating(Outputter output, NodeInfo node) =>
            ParentNodeConstructor.validating(output, this, validation, schemaType, node.getNodeKind() == Type.ELEMENT ? node.getQName() : null, node.getBaseURI());

        /// <summary>Pulled, each node selected is copied to a new tree of its own, a mutable (linked) one if copied for update; attributes and namespaces become parentless nodes.</summary>
        public override SequenceIterator iterate(XPathContext context)
        {
            // Type annotations are kept when preserving or validating; under strip they are
            // dropped.
            int options = (copyNamespaces ? CopyOptions.ALL_NAMESPACES : 0) | (validation == Validation.PRESERVE || isValidating() ? CopyOptions.TYPE_ANNOTATIONS : 0);
            return new ItemMappingIterator(getSelect().iterate(context), ItemMapper.of(item =>
            {
                if (!(item is NodeInfo node))
                {
                    return item;
                }
                // Attributes and namespaces cannot root a tree, so each becomes a parentless
                // orphan carrying the same kind, name and value.
                if (node.getNodeKind() == Type.ATTRIBUTE || node.getNodeKind() == Type.NAMESPACE)
                {
                    tree.util.Orphan o = new tree.util.Orphan(context.getConfiguration());
                    o.setNodeKind((short)node.getNodeKind());
                    o.setNodeName(NameOfNode.makeName(node));
                    o.setStringValue(node.getUnicodeStringValue());
                    // Only attributes are validated; namespace orphans get no type annotation.
                    if (isValidating() && node.getNodeKind() == Type.ATTRIBUTE)
                    {
                        o.setTypeAnnotation(validateAttribute(getRetainedStaticContext().getImportedSchema(), node, schemaType as SimpleType, validation, context));
                    }
                    return o;
                }
                // An update needs mutable copies, hence the linked tree; otherwise the
                // controller's default builder is used.
                Builder builder = copyForUpdate ? TreeModel.LINKED_TREE.makeBuilder(context.getController().makePipelineConfiguration())
                    : context.getController().makeBuilder();
                builder.open();
                // Each node gets a tree of its own, so two copies never share a tree with each
                // other or with the original.
                node.copy(isValidating() ? validating(new ComplexContentOutputter(builder), node) : builder, options, getLocation());
                builder.close();
                return builder.getCurrentRoot();
            }));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CopyOf c = new CopyOf(getSelect().copy(rebindings), copyNamespaces, validation, schemaType, rejectDuplicateAttributes);
            // These flags are set after construction, so they are carried over explicitly.
            c.copyForUpdate = copyForUpdate;
            c.copyAccumulators = copyAccumulators;
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
