namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>The use of a named attribute set (one name of use-attribute-sets): its attributes are added to the element being constructed.</summary>
    public class UseAttributeSet : Instruction, ComponentInvocation
    {
        private readonly StructuredQName targetName;
        private readonly AttributeSet target;
        /// <summary>
        /// -1 means no binding slot; process then expands the set given at construction.
        /// </summary>
        private int bindingSlot = -1;

        public UseAttributeSet(StructuredQName name, AttributeSet target)
        {
            targetName = name;
            this.target = target;
        }

        public override string getExpressionName() => "useAS";

        public override void export(trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("name", targetName);
            @out.endElement();
        }

        public override string getStreamerName() => "UseAttributeSet";

        public StructuredQName getTargetAttributeSetName() => targetName;

        public bool isDeclaredStreamable() => target.isDeclaredStreamable();

        public Component getFixedTarget() => target.getDeclaringComponent();

        public int getBindingSlot() => bindingSlot;

        public void setBindingSlot(int slot)
        {
            bindingSlot = slot;
        }

        /// <summary>
        /// The symbolic name pairs the attribute-set component kind with the set's name.
        /// </summary>
        public SymbolicName getSymbolicName() => new SymbolicName(StandardNames.XSL_ATTRIBUTE_SET, targetName);

        public override ItemType getItemType() => NodeKindType.ATTRIBUTE;

        /// <summary>
        /// Always true, since expanding the set constructs attribute nodes.
        /// </summary>
        public override bool mayCreateNewNodes() => true;

        public override void process(Outputter output, XPathContext context)
        {
            // With a slot, the attribute set is taken at run time from the component bound to that
            // slot in the context; otherwise the fixed target is used.
            AttributeSet set = bindingSlot >= 0 ? (AttributeSet)context.getTargetComponent(bindingSlot).getActor() : target;
            set.expand(output, context);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            UseAttributeSet u = new UseAttributeSet(targetName, target);
            // The slot is carried over, so the copy resolves its attribute set in the same way.
            u.bindingSlot = bindingSlot;
            ExpressionTool.copyLocationInfo(this, u);
            return u;
        }
    }
}
