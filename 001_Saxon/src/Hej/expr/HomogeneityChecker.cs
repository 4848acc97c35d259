namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;

    /// <summary>
    /// Applies the rule for the result of a path step whose type is not known statically: all nodes
    /// (then sorted into document order without duplicates) or no nodes at all; a mixture is XPTY0018.
    /// </summary>
    public class HomogeneityChecker : UnaryExpression
    {
        public HomogeneityChecker(Expression @base) : base(@base)
        {
        }

        protected override OperandRole getOperandRole() => OperandRole.INSPECT;

        public override string getExpressionName() => "homCheck";

        public override SequenceIterator iterate(XPathContext context) => check(getBaseExpression().iterate(context), getLocation());

        internal static SequenceIterator check(SequenceIterator @base, Saxon.Hej.s9api.Location location)
        {
            List<Item> items = new List<Item>();
            int nodes = 0;
            Item item;
            while ((item = @base.next()) != null)
            {
                items.Add(item);
                if (item is NodeInfo)
                {
                    nodes++;
                }
            }
            if (nodes == 0)
            {
                return new ListIterator.Of<Item>(items);
            }
            if (nodes < items.Count)
            {
                throw new XPathException("The result of a path operator contains both nodes and non-nodes", "XPTY0018", location);
            }
            return new DocumentOrderIterator(new ListIterator.Of<Item>(items), GlobalOrderComparer.getInstance());
        }

        public override Expression copy(RebindingMap rebindings)
        {
            HomogeneityChecker hc = new HomogeneityChecker(getBaseExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, hc);
            return hc;
        }
    }
}
