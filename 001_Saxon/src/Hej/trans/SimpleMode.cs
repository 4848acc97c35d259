namespace Saxon.Hej.trans
{
    using System;
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.trans.rules;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;
    using Saxon.Hej.z;

    /// <summary>
    /// A mode holding its own rules, in chains by the kind of item (and, for elements and
    /// attributes, the name) a rule can match, each chain in the order the rules are tried.
    /// </summary>
    public class SimpleMode : Mode
    {
        protected internal RuleChain genericRuleChain = new RuleChain();
        protected internal RuleChain atomicValueRuleChain = new RuleChain();
        protected internal RuleChain functionItemRuleChain = new RuleChain();
        protected internal RuleChain documentRuleChain = new RuleChain();
        protected internal RuleChain textRuleChain = new RuleChain();
        protected internal RuleChain commentRuleChain = new RuleChain();
        protected internal RuleChain processingInstructionRuleChain = new RuleChain();
        protected internal RuleChain namespaceRuleChain = new RuleChain();
        protected internal RuleChain unnamedElementRuleChain = new RuleChain();
        protected internal RuleChain unnamedAttributeRuleChain = new RuleChain();
        protected internal IntHashMap<RuleChain> namedElementRuleChains = new IntHashMap<RuleChain>(32);
        protected internal IntHashMap<RuleChain> namedAttributeRuleChains = new IntHashMap<RuleChain>(8);
        private bool ranked;
        private int stackFrameSlotsNeeded;

        public SimpleMode(StructuredQName modeName) : base(modeName)
        {
        }

        /// <summary>Make a rule of the kind this mode uses.</summary>
        public virtual Rule makeRule(Pattern pattern, RuleTarget action, int precedence, int minImportPrecedence, double priority, int sequence, int part)
        {
            return new Rule(pattern, action, precedence, minImportPrecedence, priority, sequence, part);
        }

        /// <summary>Add a rule for a template (or other action) declared at the given position in the mode.</summary>
        public void addRule(Pattern pattern, RuleTarget action, int precedence, int minImportPrecedence, double priority, int sequence, int part)
        {
            addRule(pattern, makeRule(pattern, action, precedence, minImportPrecedence, priority, sequence, part));
        }

        /// <summary>Add a rule, in the chain for the items its pattern can match.</summary>
        public void addRule(Pattern pattern, Rule newRule)
        {
            UType u = pattern.getUType();
            int fp = pattern.getFingerprint();
            RuleChain chain;
            if (u.Equals(UType.ELEMENT) || u.Equals(UType.ATTRIBUTE))
            {
                bool element = u.Equals(UType.ELEMENT);
                IntHashMap<RuleChain> map = element ? namedElementRuleChains : namedAttributeRuleChains;
                chain = fp == -1 ? (element ? unnamedElementRuleChain : unnamedAttributeRuleChain) : map.get(fp);
                if (chain == null)
                {
                    map.put(fp, chain = new RuleChain());
                }
            }
            else
            {
                chain = u.Equals(UType.DOCUMENT) ? documentRuleChain
                    : u.Equals(UType.TEXT) ? textRuleChain
                    : u.Equals(UType.COMMENT) ? commentRuleChain
                    : u.Equals(UType.PI) ? processingInstructionRuleChain
                    : u.Equals(UType.NAMESPACE) ? namespaceRuleChain
                    : !u.Equals(UType.VOID) && UType.ANY_ATOMIC.subsumes(u) ? atomicValueRuleChain
                    : !u.Equals(UType.VOID) && UType.FUNCTION_ITEMS.subsumes(u) ? functionItemRuleChain
                    : genericRuleChain;
            }
            chain.insert(newRule);
            ranked = false;
        }

        private IEnumerable<RuleChain> allChains()
        {
            yield return genericRuleChain;
            yield return atomicValueRuleChain;
            yield return functionItemRuleChain;
            yield return documentRuleChain;
            yield return textRuleChain;
            yield return commentRuleChain;
            yield return processingInstructionRuleChain;
            yield return namespaceRuleChain;
            yield return unnamedElementRuleChain;
            yield return unnamedAttributeRuleChain;
            for (IEnumerator<RuleChain> e = namedElementRuleChains.valueIterator(); e.MoveNext();)
            {
                yield return e.Current;
            }
            for (IEnumerator<RuleChain> e = namedAttributeRuleChains.valueIterator(); e.MoveNext();)
            {
                yield return e.Current;
            }
        }

        public override void processRules(Action<Rule> action)
        {
            foreach (RuleChain chain in allChains())
            {
                for (Rule r = chain.head(); r != null; r = r.getNext())
                {
                    action(r);
                }
            }
        }

        /// <summary>
        /// Give every distinct combination of precedence and priority a rank, numbered upwards from
        /// start in increasing order, so that rules compare by rank alone.
        /// </summary>
        public void computeRankings(int start)
        {
            List<Rule> rules = new List<Rule>();
            processRules(rules.Add);
            rules.Sort((a, b) => a.compareComputedRank(b));
            int rank = start;
            for (int i = 0; i < rules.Count; i++)
            {
                if (i > 0 && rules[i].compareComputedRank(rules[i - 1]) != 0)
                {
                    rank++;
                }
                rules[i].setRank(rank);
            }
            ranked = true;
        }

        /// <summary>Give the local variables of the patterns slots, and note the size of stack frame matching needs.</summary>
        public void allocateAllPatternSlots()
        {
            int max = 0;
            processRules(r => max = Math.Max(max, ExpressionTool.allocateSlots(r.getPattern(), 0, null)));
            stackFrameSlotsNeeded = max;
        }

        /// <summary>The chain of rules for elements or attributes of the given name, or null.</summary>
        public RuleChain getNamedRuleChain(XPathContext context, int kind, NamespaceUri uri, string local)
        {
            int fp = context.getNamePool().getFingerprint(uri, local);
            return fp == -1 ? null : (kind == Type.ELEMENT ? namedElementRuleChains : namedAttributeRuleChains).get(fp);
        }

        /// <summary>The state for searching a chain; an optimizing mode may check preconditions with it.</summary>
        protected internal virtual RuleSearchState makeRuleSearchState(RuleChain chain, XPathContext context) => RuleSearchState.getInstance();

        protected internal virtual bool ruleMatches(Rule r, Item item, XPathContextMajor context, RuleSearchState ruleSearchState) =>
            r.isAlwaysMatches() || r.matches(item, context);

        public override Rule getRule(Item item, XPathContext context) => searchRules(item, context, null);

        public override Rule getRule(Item item, int min, int max, XPathContext context) =>
            searchRules(item, context, r => r.getPrecedence() >= min && r.getPrecedence() <= max);

        public override Rule getNextMatchRule(Item item, Rule currentRule, XPathContext context)
        {
            if (!ranked)
            {
                computeRankings(1);
            }
            return searchRules(item, context, r =>
            {
                int c = r.compareRank(currentRule);
                return c < 0 || (c == 0 && r.getSequence() < currentRule.getSequence());
            });
        }

        /// <summary>The best rule that matches the item and passes the filter, or null; another matching rule of the same rank is dealt with as the mode says.</summary>
        private Rule searchRules(Item item, XPathContext context, Func<Rule, bool> filter)
        {
            Rule best = searchAllChains(item, context, filter);
            if (best != null && isCheckingMultipleMatches())
            {
                Rule other = searchAllChains(item, context, r => (filter == null || filter(r)) && r.compareRank(best) == 0 && r.getSequence() != best.getSequence());
                if (other != null)
                {
                    reportMultipleMatch(item, best, other, context);
                }
            }
            return best;
        }

        private Rule searchAllChains(Item item, XPathContext context, Func<Rule, bool> filter)
        {
            if (!ranked)
            {
                computeRankings(1);
            }
            XPathContextMajor c = context.newContext();
            if (stackFrameSlotsNeeded > 0)
            {
                c.openStackFrame(stackFrameSlotsNeeded);
            }
            Rule best = null;
            if (item is NodeInfo node)
            {
                int kind = node.getNodeKind();
                if (kind == Type.ELEMENT || kind == Type.ATTRIBUTE)
                {
                    RuleChain named = node.hasFingerprint()
                        ? (kind == Type.ELEMENT ? namedElementRuleChains : namedAttributeRuleChains).get(node.getFingerprint())
                        : getNamedRuleChain(context, kind, node.getNamespaceUri(), node.getLocalPart());
                    best = searchChain(named, item, c, filter, best);
                    best = searchChain(kind == Type.ELEMENT ? unnamedElementRuleChain : unnamedAttributeRuleChain, item, c, filter, best);
                }
                else
                {
                    RuleChain chain = kind == Type.DOCUMENT ? documentRuleChain
                        : kind == Type.TEXT ? textRuleChain
                        : kind == Type.COMMENT ? commentRuleChain
                        : kind == Type.PROCESSING_INSTRUCTION ? processingInstructionRuleChain
                        : namespaceRuleChain;
                    best = searchChain(chain, item, c, filter, best);
                }
            }
            else if (item is AtomicValue)
            {
                best = searchChain(atomicValueRuleChain, item, c, filter, best);
            }
            else if (item is FunctionItem)
            {
                best = searchChain(functionItemRuleChain, item, c, filter, best);
            }
            return searchChain(genericRuleChain, item, c, filter, best);
        }

        /// <summary>The better of the best rule so far and the first rule of the chain that matches and passes the filter.</summary>
        private Rule searchChain(RuleChain chain, Item item, XPathContextMajor context, Func<Rule, bool> filter, Rule best)
        {
            if (chain == null || chain.head() == null)
            {
                return best;
            }
            RuleSearchState state = makeRuleSearchState(chain, context);
            for (Rule r = chain.head(); r != null; r = r.getNext())
            {
                if (best != null)
                {
                    int c = r.compareRank(best);
                    if (c < 0 || (c == 0 && r.getSequence() < best.getSequence()))
                    {
                        break;
                    }
                }
                if ((filter == null || filter(r)) && state.checkPreconditions(r) && ruleMatches(r, item, context, state))
                {
                    return r;
                }
            }
            return best;
        }

        /// <summary>Work out the streamability of the rules; the base edition evaluates streamable modes without streaming.</summary>
        public virtual void computeStreamability()
        {
        }

        /// <summary>Turn streamable template rules into their streaming form; the base edition keeps them as they are.</summary>
        public virtual void invertStreamableTemplates()
        {
        }

        /// <summary>Prepare the mode for streaming, if it is streamable; the base edition does not stream.</summary>
        public virtual void prepareStreamability()
        {
        }

        /// <summary>Index the rule chains to speed up matching; the base edition searches them as they are.</summary>
        public virtual void optimizeRules()
        {
        }
    }
}
