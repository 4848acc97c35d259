namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>
    /// The base of the instructions that construct a node whose content is a string (text,
    /// attribute, comment, processing instruction, namespace): pushed, the node is written to the
    /// output; pulled, it is made as a parentless node.
    /// </summary>
    public abstract class SimpleNodeConstructor : Instruction
    {
        protected Operand selectOp;

        protected SimpleNodeConstructor(Expression select)
        {
            selectOp = new Operand(this, select, OperandRole.SINGLE_ATOMIC);
        }

        public Expression getSelect() => selectOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(selectOp);

        public override bool mayCreateNewNodes() => true;

        public override int getImplementationMethod() => EVALUATE_METHOD | PROCESS_METHOD;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        /// <summary>The kind of node constructed (as in Type).</summary>
        public abstract int getNodeKind();

        public override ItemType getItemType() => NodeKindType.of(getNodeKind());

        /// <summary>The name of the node, or null for a kind of node that has none.</summary>
        public virtual NodeName evaluateNodeName(XPathContext context) => null;

        /// <summary>Check the string value and adjust it as the rules for the kind of node require.</summary>
        protected virtual UnicodeString checkContent(UnicodeString data, XPathContext context) => data;

        /// <summary>Write the node, with its (checked) value, to the output.</summary>
        public abstract void processValue(UnicodeString value, Outputter output, XPathContext context);

        private UnicodeString evaluateContent(XPathContext context) => checkContent(getSelect().evaluateAsString(context), context);

        public override void process(Outputter output, XPathContext context)
        {
            try
            {
                processValue(evaluateContent(context), output, context);
            }
            catch (trans.XPathException e)
            {
                throw e.maybeWithLocation(getLocation());
            }
        }

        public override Item evaluateItem(XPathContext context)
        {
            NodeName name = evaluateNodeName(context);
            Orphan o = new Orphan(context.getConfiguration());
            o.setNodeKind((short)getNodeKind());
            o.setNodeName(name);
            o.setStringValue(evaluateContent(context));
            return o;
        }

        public override SequenceIterator iterate(XPathContext context) => SingletonIterator.makeIterator(evaluateItem(context));
    }
}
