using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Executes <code>xsl:iterate</code><p>All items sent to this class are appended without change to the result feed
    /// . There's no particular call for this instruction to be executed atomically (unlike, say,
    /// <code>xsl:for-each</code> where the input is a sequence of items possibly derived from an atomic value.</p></summary>
    public class IterateAction : ForEachAction
    {
        /// <summary>
        /// Once an xsl:break has run, every later event is ignored until close().
        /// </summary>
        internal bool broken;
        internal Terminator terminator;

        /// <summary>Creates a new xsl:iterate action</summary>
        /// <param name="watchManager">the manager of watches (which determines their lifetime)</param>
        /// <param name="expression">the expression (xsl:iterate) being executed</param>
        /// <param name="result">the destination for the results</param>
        /// <param name="context">the dynamic evaluation context</param>
        public IterateAction(WatchManager watchManager, Expression expression, ItemFeed result, XPathContext context)
          : base(watchManager, expression, result, context)
        {
        }

        //@Override
        public override void open(Terminator terminator)
        {
            base.open(terminator);
            this.terminator = terminator;
            XPathContext evalContext = getContext();
            ((IterateInstr)getExpression()).getInitiallyExp().process(getNextOutputter(), evalContext);
            makeBodyContext();
        }

        //@Override
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            if (broken)
            {
                return null;
            }
            return base.startSelectedParentNode(node, locationId);
        }

        //@Override
        public override void append(Item it)
        {
            if (broken)
            {
                return;
            }
            base.append(it);
            // Checks after each item, because the body that has just run may have executed
            // xsl:break.
            checkForBreakInstruction();
        }

        //@Override
        public override void endSelectedParentNode(Location locationId)
        {
            if (broken)
            {
                return;
            }
            base.endSelectedParentNode(locationId);
            checkForBreakInstruction();
        }

        private void checkForBreakInstruction()
        {
            // Break is detected through the tail-call information in the major context being a
            // BreakInstr.
            if (getContext().getMajorContext().getTailCallInfo() is BreakInstr)
            {
                broken = true;
                if (getWatchManager().allowsEarlyExit())
                {
                    // The input is stopped early only when the watch manager allows it. Otherwise
                    // the events still arrive and are dropped.
                    terminator.terminate();
                }
            }
        }

        //@Override
        public override void close()
        {
            if (!broken)
            {
                // The on-completion block runs only if the iteration was not broken. The flag is
                // then reset so a later reopen starts unbroken.
                ItemFeed.processItems(((IterateInstr)getExpression()).getOnCompletion().iterate(getContext()), getNextOutputter());
            }
            broken = false;
            base.close();
        }
    }
}
