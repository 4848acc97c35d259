namespace Saxon.Hej.trans.rules
{
    /// <summary>A linked list of rules, in the order in which they must be tried: best rank, then latest declared, first.</summary>
    public class RuleChain
    {
        private Rule first;

        /// <summary>Data an optimizing mode attaches to the chain to speed up the search, or null.</summary>
        public object optimizationData;

        public RuleChain()
        {
        }

        public RuleChain(Rule head)
        {
            first = head;
        }

        public Rule head() => first;

        public bool hasOptimizationData() => optimizationData != null;

        public int getLength()
        {
            int n = 0;
            for (Rule r = first; r != null; r = r.getNext())
            {
                n++;
            }
            return n;
        }

        /// <summary>Insert a rule at its place in the order (precedence, then priority, then declaration order, all descending).</summary>
        public void insert(Rule rule)
        {
            Rule prev = null, r = first;
            while (r != null && !rule.comesBefore(r))
            {
                prev = r;
                r = r.getNext();
            }
            rule.setNext(r);
            if (prev == null)
            {
                first = rule;
            }
            else
            {
                prev.setNext(rule);
            }
        }
    }
}
