namespace Saxon.Hej.expr.accum
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.trans.rules;
    using Saxon.Hej.tree.iter;

    /// <summary>
    /// The values of an accumulator for every node of one tree, computed in one walk of the tree
    /// (in document order, applying the pre-descent rules on reaching a node and the post-descent
    /// rules on leaving it) the first time a value is asked for.
    /// </summary>
    public class AccumulatorData : IAccumulatorData
    {
        private readonly Accumulator accumulator;
        private readonly Dictionary<NodeInfo, Sequence> before = new Dictionary<NodeInfo, Sequence>();
        private readonly Dictionary<NodeInfo, Sequence> after = new Dictionary<NodeInfo, Sequence>();
        private bool building;

        public AccumulatorData(Accumulator acc)
        {
            accumulator = acc;
        }

        public Accumulator getAccumulator() => accumulator;

        /// <summary>Compute the values for every node of the tree rooted at the given node.</summary>
        public void buildIndex(NodeInfo root, XPathContext context)
        {
            if (building)
            {
                throw new XPathException("The value of accumulator " + accumulator.getAccumulatorName().getDisplayName()
                    + " depends on itself", "XTDE3400");
            }
            building = true;
            try
            {
                XPathContextMajor c = context.newCleanContext();
                c.setCurrentComponent(accumulator.getDeclaringComponent());
                c.openStackFrame(accumulator.getSlotManagerForInitialValueExpression());
                c.setCurrentIterator(new ManualIterator(root));
                Sequence value = ExpressionTool.eagerEvaluate(accumulator.getInitialValueExpression(), c);
                visit(root, value, c);
            }
            finally
            {
                building = false;
            }
        }

        private Sequence visit(NodeInfo node, Sequence value, XPathContextMajor context)
        {
            value = applyRule(accumulator.getPreDescentRules(), node, value, context);
            before[node] = value;
            if (node.hasChildNodes())
            {
                SequenceIterator children = node.iterateChildAxis(null);
                for (NodeInfo child; (child = (NodeInfo)children.next()) != null;)
                {
                    value = visit(child, value, context);
                }
            }
            value = applyRule(accumulator.getPostDescentRules(), node, value, context);
            after[node] = value;
            return value;
        }

        /// <summary>The new value given by the best rule of the mode matching the node, or the value unchanged if none matches.</summary>
        private Sequence applyRule(SimpleMode rules, NodeInfo node, Sequence value, XPathContextMajor context)
        {
            Rule rule = rules.getRule(node, context);
            if (rule == null)
            {
                return value;
            }
            AccumulatorRule action = (AccumulatorRule)rule.getAction();
            XPathContextMajor c = context.newContext();
            if (action.getStackFrameMap().getNumberOfVariables() == 0)
            {
                c.openStackFrame(1);
            }
            else
            {
                c.openStackFrame(action.getStackFrameMap());
            }
            c.setLocalVariable(0, value);
            c.setCurrentIterator(new ManualIterator(node));
            Sequence result = ExpressionTool.eagerEvaluate(action.getNewValueExpression(), c);
            if (!accumulator.getType().matches(result, context.getConfiguration().getTypeHierarchy()))
            {
                throw new XPathException("The value computed by accumulator " + accumulator.getAccumulatorName().getDisplayName()
                    + " for " + tree.util.Navigator.getPath(node) + " does not match its declared type " + accumulator.getType(), "XTTE3400");
            }
            return result;
        }

        public Sequence getValue(NodeInfo node, bool postDescent)
        {
            return (postDescent ? after : before).TryGetValue(node, out Sequence v) ? v : null;
        }
    }
}
