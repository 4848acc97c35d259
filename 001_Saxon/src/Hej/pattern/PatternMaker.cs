namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>Helpers for turning path expressions into patterns.</summary>
    public static class PatternMaker
    {
        /// <summary>
        /// The axis from a node selected by the step to the node the step starts from: PARENT for the child,
        /// attribute and namespace axes, ANCESTOR for the descendant axes (a filtered step: that of its base).
        /// </summary>
        public static int getAxisForPathStep(Expression step)
        {
            if (step is FilterExpression f)
            {
                return getAxisForPathStep(f.getSelectExpression());
            }
            if (step is AxisExpression a)
            {
                switch (a.getAxis())
                {
                    case AxisInfo.CHILD:
                    case AxisInfo.ATTRIBUTE:
                    case AxisInfo.NAMESPACE:
                        return AxisInfo.PARENT;
                    case AxisInfo.DESCENDANT:
                    case AxisInfo.DESCENDANT_OR_SELF:
                        return AxisInfo.ANCESTOR;
                }
                throw new XPathException("The " + AxisInfo.axisName[a.getAxis()] + " axis cannot be used in a pattern", "XTSE0340");
            }
            throw new XPathException("The path in a pattern must contain simple steps", "XTSE0340");
        }
    }
}
