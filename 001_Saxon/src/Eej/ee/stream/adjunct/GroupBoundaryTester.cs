using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr;



namespace Saxon.Eej.ee.stream.adjunct
{
    /**
     * A GroupBoundaryTester tests for the boundary between two adjacent groups
     * for the purposes of xsl:for-each-group. These generalise xsl:
     * group-adjacent, group-starting-with, group-ending-with, allowing
     * a partitioning of the sequence of items operated on by an xsl:for-each-group
     * instruction to be performed in streaming mode.
     */

    public abstract class GroupBoundaryTester
    {

    /**
         * Subexpression of this expression, that changes when new child iterations are
         * spawned.
         */

    /*@Nullable*/   private ForEachGroup controllingExpression;
        /// <summary>
        /// Fixed at construction; subclasses evaluate keys and patterns against this context, whose
        /// context item is the item being notified.
        /// </summary>
        private readonly XPathContext localContext;

        /**
         * Notify the next item in the population to be grouped
         *
         * @return true if the item starts a new group (that is, if it represents a group boundary).
         */

        public abstract bool notifyItem();

        /**
         * Create the analyzed group.
         *
         * @param expression the underlying instruction
         * @param context    the Saxon dynamic evaluation context
         */

        public GroupBoundaryTester(ForEachGroup expression, XPathContext context)
        {
            // The controlling expression can be replaced later through setControllingExpression,
            // unlike the context.
            controllingExpression = expression;
            localContext = context;
        }


        /**
         * Get the local (per-group) context
         *
         * @return the context for evaluating expressions within the current group
         */

        protected internal XPathContext getLocalContext()
        {
            // The caller is expected to have set the context item to the current item before
            // notifyItem is called.
            return localContext;
        }

        /**
         * Set the subexpression of this expression, that changes when new child iterations are
         * spawned.
         *
         * @param controllingExpression the subexpression with may be dependent on the
         *                              context set up by new child iterators
         */

        public void setControllingExpression(ForEachGroup controllingExpression)
        {
            this.controllingExpression = controllingExpression;
        }

        /**
         * Get the subexpression of this expression, that changes when new child iterations are
         * spawned.
         */

        public ForEachGroup getControllingExpression()
        {
            return controllingExpression;
        }


    }
}
