namespace Saxon.Hej.trans.rules
{
    /// <summary>
    /// State kept while the rules of one chain are searched for one item; the base state checks
    /// nothing beyond the patterns themselves.
    /// </summary>
    public class RuleSearchState
    {
        private static readonly RuleSearchState INSTANCE = new RuleSearchState();

        protected RuleSearchState()
        {
        }

        public static RuleSearchState getInstance() => INSTANCE;

        /// <summary>False if cheap preconditions of the rule already show that it cannot match.</summary>
        public virtual bool checkPreconditions(Rule rule) => true;
    }
}
