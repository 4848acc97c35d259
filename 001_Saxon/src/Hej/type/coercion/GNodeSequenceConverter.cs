namespace Saxon.Hej.type.coercion
{
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.ma;
    using Saxon.Hej.ma.jnode;
    using Saxon.Hej.om;
    using Saxon.Hej.type.gnode;

    /// <summary>
    /// The coercion of items to gnode() (4.0): a node is kept, a map or array becomes the root JNode of the
    /// tree over it, and any other item is a type error.
    /// </summary>
    public sealed class GNodeSequenceConverter : UnaryExpression
    {
        private readonly Supplier<RoleDiagnostic> role;

        public GNodeSequenceConverter(Expression sequence, Supplier<RoleDiagnostic> role) : base(sequence)
        {
            this.role = role;
        }

        protected override OperandRole getOperandRole() => OperandRole.NAVIGATE;

        public override string getExpressionName() => "gnodeConverter";

        public override ItemType getItemType() => AnyGNodeType.getInstance();

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context) => new ItemMappingIterator(getBaseExpression().iterate(context), ItemMapper.of(item =>
            item is GNode ? item : item is MapOrArray m ? RootJNode.obtainRootJNode(m)
                : throw new CoercionRequest(value.SequenceType.SINGLE_GNODE, context.getConfiguration(), role, getLocation()).typeError(AnyGNodeType.getInstance(), item)));

        public override Expression copy(RebindingMap rebindings)
        {
            GNodeSequenceConverter c = new GNodeSequenceConverter(getBaseExpression().copy(rebindings), role);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
