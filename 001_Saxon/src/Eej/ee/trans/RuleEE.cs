using System.Collections.Generic;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.trans.rules;

namespace Saxon.Eej.ee.trans
{

    /**
     * A Rule is an object that represents a set of conditions which, if satisfied,
     * causes some action (the outcome) to be taken: this is the EE version with
     * extra preconditions.
     */

    public class RuleEE : Rule
    {

        /// <summary>
        /// The list starts empty, so a rule with no preconditions always passes checkPreconditions.
        /// </summary>
        private IList<Precondition> preconditions = new List<Precondition>();

        /**
         * Create a rule
         */

        public RuleEE(Pattern p, RuleTarget o, int prec, int min, double prio, int seq, int part)
            : base(p, o, prec, min, prio, seq, part)
        {
        }

        public IList<Precondition> getPreconditions()
        {
            return preconditions;
        }

        public void addPrecondition(Precondition condition)
        {
            // When the list is still empty it is replaced by a fresh one, so a list returned
            // earlier by getPreconditions is not the one that receives the condition.
            if (preconditions.Count == 0)
            {
                preconditions = new List<Precondition>();
            }
            preconditions.Add(condition);
        }

        /// <summary>
        /// Every precondition must hold; evaluation stops at the first one that fails, and an empty
        /// list returns true.
        /// </summary>
        public bool checkPreconditions(PreconditionMatcher state)
        {
            foreach (Precondition c in preconditions)
            {
                if (!c.isSatisfied(state))
                {
                    return false;
                }
            }
            return true;
        }

        public override void exportOtherProperties(ExpressionPresenter @out)
        {
            // no attributes to add
        }

    }

}
