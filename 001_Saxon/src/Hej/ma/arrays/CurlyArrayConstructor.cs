namespace Saxon.Hej.ma.arrays
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>array { E }: an array with one member for each item of the value of E.</summary>
    public class CurlyArrayConstructor : UnaryExpression
    {
        public CurlyArrayConstructor(Expression content) : base(content)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.NAVIGATE;

        public override string getExpressionName() => "curlyArray";

        /// <summary>
        /// Each member holds exactly one item, so the member type is exactly-one of the content's
        /// item type.
        /// </summary>
        public override ItemType getItemType() => new ArrayItemType(SequenceType.one(getBaseExpression().getItemType()));

        /// <summary>
        /// Always a single array, even when the content is empty: array { () } is the empty array.
        /// </summary>
        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        protected internal override int computeSpecialProperties() => 0;

        public override Item evaluateItem(XPathContext context) => SimpleArrayItem.makeSimpleArrayItem(getBaseExpression().iterate(context));

        public override Expression copy(RebindingMap rebindings)
        {
            CurlyArrayConstructor c = new CurlyArrayConstructor(getBaseExpression().copy(rebindings));
            // Copying the location info keeps error locations on the copy the same as on the
            // original.
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
