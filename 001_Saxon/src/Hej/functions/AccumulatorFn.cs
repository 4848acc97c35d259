namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>fn:accumulator-before and fn:accumulator-after: the value of a named accumulator at the context node.</summary>
    public abstract class AccumulatorFn : SystemFunction
    {
        /// <summary>Which value of an accumulator is wanted (or being computed); END is the phase="end" rules, evaluated outside streaming.</summary>
        public enum Phase
        {
            /// <summary>
            /// END is the phase of the phase="end" rules, which are evaluated outside streaming.
            /// </summary>
            BEFORE, AFTER, UNSPECIFIED, END
        }

        public abstract Phase getPhase();

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string name = arguments[0].head().getStringValue();
            // A name that is not a valid QName is reported with XTDE3340, the same code used for
            // an undeclared accumulator.
            StructuredQName qName = qNameArg(name, false, "accumulator", "XTDE3340", context);
            Accumulator acc = getRetainedStaticContext().getPackageData().getAccumulatorRegistry().getAccumulator(qName);
            if (acc == null)
            {
                throw new XPathException("Accumulator " + name + " has not been declared", "XTDE3340", context);
            }
            // An absent context item raises XTDE3350; a context item that is not a node raises
            // XTTE3360.
            if (!(context.getContextItem() is NodeInfo node))
            {
                // Any phase other than AFTER is named "before" in the message.
                throw new XPathException("The context item for accumulator-" + (getPhase() == Phase.AFTER ? "after" : "before") + "() must be a node",
                    context.getContextItem() == null ? "XTDE3350" : "XTTE3360", context);
            }
            // A value already known from streaming takes precedence; null means none is known, so
            // the value is computed over the tree.
            Sequence value = getRetainedStaticContext().getPackageData().getAccumulatorRegistry()
                .getStreamingAccumulatorValue(node, acc, getPhase());
            if (value != null)
            {
                return value;
            }
            // The cast requires an XsltController; any other controller throws
            // InvalidCastException.
            AccumulatorManager manager = ((XsltController)context.getController()).getAccumulatorManager();
            // The flag is true only for accumulator-after.
            return manager.getAccumulatorData(node.getTreeInfo(), acc, context).getValue(node, getPhase() == Phase.AFTER);
        }

        public class AccumulatorBefore : AccumulatorFn
        {
            public override Phase getPhase() => Phase.BEFORE;
        }

        public class AccumulatorAfter : AccumulatorFn
        {
            public override Phase getPhase() => Phase.AFTER;

            /// <summary>
            /// Only accumulator-after names a streamer.
            /// </summary>
            public override string getStreamerName() => "AccumulatorAfter";
        }
    }
}
