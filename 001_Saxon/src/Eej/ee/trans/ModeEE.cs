using Saxon.Eej.ee.stream;
using Saxon.Eej.trans;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using static Saxon.Hej.trans.Mode;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.trans {
    /**
     * A Mode is a collection of rules; the selection of a rule to match a given element
     * is determined by a Mode.
     */

    // Note: the Mode class isn't simply a collection of rules. It's a way of navigating from
    // the triggering element and its ancestors to find the most specific matching rule.

    public class ModeEE : ModePE {

        /// <summary>
        /// The compilerInfo argument is not used.
        /// </summary>
        public ModeEE(StructuredQName modeName, CompilerInfo compilerInfo) : base(modeName) {
            init();
        }

        private void init() {
        }

        /**
         * Output the names of the accumulators used by this mode
         *
         * @param presenter the expression presenter used to display the structure
         */
        protected internal override void exportUseAccumulators(ExpressionPresenter presenter) {
            // The names are written space-separated into one "useAcc" attribute, which is left out
            // when no accumulators are used.
            ISet<Accumulator> usedAccumulators = getAccumulators();
            if (usedAccumulators != null && usedAccumulators.Count != 0) {
                StringBuilder sb = new StringBuilder(256);
                foreach (Accumulator acc in usedAccumulators) {
                    string name = acc.getAccumulatorName().getEQName();
                    if (sb.length() != 0) {
                        sb.append(" ");
                    }
                    sb.append(name);
                }
                presenter.emitAttribute("useAcc", sb.ToString());
            }
        }

        public override Rule makeRule(Pattern pattern, RuleTarget action, int precedence, int minImportPrecedence, double priority, int sequence, int part) {
            return new RuleEE(pattern, action, precedence, minImportPrecedence, priority, sequence, part);
        }

        /// <summary>
        /// Only chains that optimizeRuleChain indexed get a precondition matcher; the rest use the
        /// shared state.
        /// </summary>
        protected internal override RuleSearchState makeRuleSearchState(RuleChain chain, XPathContext context) {
            if (chain.hasOptimizationData()) {
                return new PreconditionMatcher(chain, context);
            } else {
                return RuleSearchState.getInstance();
            }
        }

        /**
         * Get a rule-chain containing all the rules that might match a given node,
         * based on its name. The rule-chain is a linked list, which is constructed to satisfy the rules
         * for default priorities and for import precedence.
         * <p>The relevant rule chain is defined as follows:</p>
         * <ul>
         * <li>If the node is an element or attribute with a fingerprint, return the list (if any)
         * for node tests that match that name</li>
         * <li>Otherwise, if the node is an element or attribute, return the named rule chain
         * for its namespace URI and local name</li>
         * <li>Otherwise, return null</li>
         * </ul>
         * @param node the node whose name is to be matched.
         * @param context an XPath evaluation context
         * @return a rule-chain to be searched
         */
        public RuleChain getNamedNodeChain(NodeInfo node, XPathContext context) {
            // Fingerprinted names use the integer-keyed maps. Other names are looked up by URI and
            // local part. Nodes of other kinds have no named chain.
            if (node.hasFingerprint()) {
                switch (node.getNodeKind()) {
                    case Type.ELEMENT:
                        return namedElementRuleChains.get(node.getFingerprint());
                    case Type.ATTRIBUTE:
                        return namedAttributeRuleChains.get(node.getFingerprint());
                }
            } else {
                int kind = node.getNodeKind();
                if (kind == Type.ELEMENT || kind == Type.ATTRIBUTE) {
                    return getNamedRuleChain(context, node.getNodeKind(), node.getNamespaceUri(), node.getLocalPart());
                }
            }
            return null;
        }

        public RuleChain getUnnamedNodeChain(NodeInfo node) {
            switch (node.getNodeKind()) {
                case Type.DOCUMENT:
                    return documentRuleChain;
                case Type.ELEMENT:
                    return unnamedElementRuleChain;
                case Type.ATTRIBUTE:
                    return unnamedAttributeRuleChain;
                case Type.TEXT:
                    return textRuleChain;
                case Type.COMMENT:
                    return commentRuleChain;
                case Type.PROCESSING_INSTRUCTION:
                    return processingInstructionRuleChain;
                case Type.NAMESPACE:
                    return namespaceRuleChain;
                default:
                    // Every node kind is handled above, so reaching this branch means an unknown
                    // kind.
                    throw new AssertionError("Unknown node kind");
            }
        }

        protected internal override bool ruleMatches(Rule r, Saxon.Hej.om.Item item, XPathContextMajor context, RuleSearchState ruleSearchState) {
            // Preconditions are checked before the full match, letting rules whose indexed
            // condition fails skip it. Always-matching rules bypass both.
            return r.isAlwaysMatches() || (ruleSearchState.checkPreconditions(r) && r.matches(item, context));
        }

        /**
         * Check that every template rule in the mode (as reloaded from a package) is streamable.
         *
         * @throws XPathException if one of the template rules is not streamable
         */

        public override void computeStreamability() {
            // Applies to rules reloaded from a package. Any FREE_RANGING sweep or ROAMING posture
            // fails, and every reason collected is put in the message.
            processRules((r) => {

                TemplateRuleEE rule = (TemplateRuleEE)r.getAction();
                IList<string> reasons = new List<string>();
                PostureAndSweep postureAndSweep = Streamability.getStreamability(rule.getBody(), ContextItemStaticInfoEE.DEFAULT, reasons);
                if (postureAndSweep.getSweep() == Sweep.FREE_RANGING ||
                        postureAndSweep.getPosture() == Posture.ROAMING) {
                    StringBuilder sb = new StringBuilder("Stylesheet packaging problem: reloaded template with match = " +
                            rule.getMatchPattern().toShortString() + " is not streamable. ");
                    foreach (string s in reasons) {
                        sb.append(s).append(". ");
                    }
                    throw new XPathException(sb.ToString());
                }
            });
        }

        /// <summary>
        /// First pass: a rule with unknown streamability that is not streamable raises XTSE3430.
        /// Any rule not declared streamable clears the mode's streamable flag.
        /// </summary>
        public override void invertStreamableTemplates() {
            if (isDeclaredStreamable()) {
                processRules((r) => {
                        TemplateRuleEE rule = (TemplateRuleEE)r.getAction();
                        if (rule.getBody() != null) {
                            if (Streamability.getPostureAndSweepIfKnown(rule.getBody()) == null &&
                                    !rule.isActuallyStreamable(new List<string>())) {
                                throw new XPathException("Template rule is not streamable", "XTSE3430", rule);
                            }
                            if (!rule.isDeclaredStreamable()) {
                                setStreamable(false);
                            }
                        }
                    });
            }

            // Inversion runs only if the mode is still streamable after the first pass, and only
            // for rules whose body consumes the input.
            if (isDeclaredStreamable()) {
                processRules((r) => {
                        TemplateRuleEE rule = (TemplateRuleEE)r.getAction();
                        if (rule.getBody() != null &&
                                Streamability.getSweep(rule.getBody()) == Sweep.CONSUMING) {
                            rule.makeInversion();
                        }
                    });
            }
        }

        /**
         * Preprocess all the rule chains of the mode to add fast-track conditions
         */

        public override void optimizeRules() {
            optimizeRuleChain(documentRuleChain);
            optimizeRuleChain(unnamedElementRuleChain);
            foreach (RuleChain chain in namedElementRuleChains.valueSet()) {
                optimizeRuleChain(chain);
            }
            optimizeRuleChain(unnamedAttributeRuleChain);
            foreach (RuleChain chain in namedAttributeRuleChains.valueSet()) {
                optimizeRuleChain(chain);
            }
            optimizeRuleChain(textRuleChain);
            optimizeRuleChain(commentRuleChain);
            optimizeRuleChain(processingInstructionRuleChain);
            optimizeRuleChain(namespaceRuleChain);
            optimizeRuleChain(genericRuleChain);
            optimizeRuleChain(atomicValueRuleChain);
            optimizeRuleChain(functionItemRuleChain);
        }

        /// <summary>
        /// Indexing pays off only for chains of at least 10 rules that keep more than 4
        /// preconditions or characteristics after filtering.
        /// </summary>
        public void optimizeRuleChain(RuleChain chain) {
            if (chain.getLength() >= 10) {
                IDictionary<Precondition, IList<RuleEE>> preconditions = new Dictionary<Precondition, IList<RuleEE>>();
                IDictionary<Characteristic, Characteristic> characteristics = new Dictionary<Characteristic, Characteristic>();
                for (Rule r = chain.head(); r != null; r = r.getNext()) {
                    computeCandidatePreconditions((RuleEE)r, preconditions, characteristics);
                }
                // Filtering leaves characteristics untouched, so a chain can still be indexed on
                // the characteristic count alone.
                preconditions = filterPreconditions(chain, preconditions);
                if (preconditions.Count > 4 || characteristics.Count > 4) {
                    allocatePreconditionSlots(preconditions);
                    allocateCharacteristicSlots(characteristics);
                    chain.optimizationData = new RuleChainOptimizationData(preconditions, MapUtils.KeySet(characteristics));
                }
            }
        }

        private void computeCandidatePreconditions(RuleEE rule,
                IDictionary<Precondition, IList<RuleEE>> preconditions,
                IDictionary<Characteristic, Characteristic> characteristics) {
            Pattern pattern = rule.getPattern();
            GeneralPatternOptimizer.getInstance().process(rule, pattern, preconditions, characteristics);
        }

        /// <summary>
        /// A precondition is kept only if between 3 and total−3 rules share it. With 10 rules the
        /// count must be 3 to 7; tests shared by almost no rule or almost every rule are dropped.
        /// </summary>
        private IDictionary<Precondition, IList<RuleEE>> filterPreconditions(RuleChain chain,
                IDictionary<Precondition, IList<RuleEE>> candidates) {
            IDictionary<Precondition, IList<RuleEE>> result = new Dictionary<Precondition, IList<RuleEE>>();
            int total = chain.getLength();
            foreach (var entry in candidates) {
                int count = entry.Value.Count;
                if (count >= 3 && count <= total - 3) {
                    MapUtils.Put(result, entry.Key, entry.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Slots are numbered in dictionary order starting at 0. Each rule learns the preconditions
        /// it depends on.
        /// </summary>
        private void allocatePreconditionSlots(IDictionary<Precondition, IList<RuleEE>> conditions) {
            int i = 0;
            foreach (KeyValuePair<Precondition, IList<RuleEE>> entry in conditions) {
                entry.Key.setSlotNumber(i++);
                foreach (RuleEE rule in entry.Value) {
                    rule.addPrecondition(entry.Key);
                }
            }
        }

        private void allocateCharacteristicSlots(IDictionary<Characteristic, Characteristic> characteristics) {
            int i = 0;
            foreach (Characteristic c in MapUtils.KeySet(characteristics)) {
                c.setSlotNumber(i++);
            }
        }

        /**
         * List all rules in this rule chain
         * @param chain the head of the chain
         * @return a list of all the rules in the chain
         */

        public static IList<Rule> listRules(RuleChain chain) {
            // A null chain gives an empty list.
            Rule item = chain == null ? null : chain.head();
            IList<Rule> result = new List<Rule>();
            while (item != null) {
                result.Add(item);
                item = item.getNext();
            }
            return result;
        }

        /**
         * Select the rule that comes first: this is the rule with the highest
         * precedence level, or if there are multiple rules with the same precedence
         * level, the one with the highest priority.
         *
         * @param chain1 head of the first chain, ordered in decreasing precedence
         *               and decreasing priority
         * @param chain2 head of the second chain, ordered in decreasing precedence
         *               and decreasing priority
         * @return true if chain1 comes first
         */

        protected internal static bool useFirst(Rule chain1, Rule chain2) {
            // A null chain is exhausted, so the other one is taken.
            if (chain1 == null) {
                return false;
            }
            if (chain2 == null) {
                return true;
            }
            int r = chain1.compareRank(chain2);
            if (r > 0) {
                return true;
            }
            // On equal rank the later-declared rule, the higher sequence, comes first; ties on
            // sequence go to chain1.
            return r == 0 && chain1.getSequence() >= chain2.getSequence();
        }

        /**
         * Create an array consisting of all the rules in a rule chain in the
         * order of decreasing precedence and priority (the order in which they
         * must be searched), by merging two sub-chains (the named node chain and the unnamed
         * node chain)
         *
         * @param chain1 head of the first chain, ordered in decreasing precedence
         *               and decreasing priority
         * @param chain2 head of the second chain, ordered in decreasing precedence
         *               and decreasing priority
         * @return the merged list of rules, in order of decreasing precedence and priority
         */

        public static IList<Rule> orderRules(RuleChain chain1, RuleChain chain2) {

            // This code builds a list of the rules in order of decreasing precedence
            // and priority by merging the two chains, each of which is already in that order.

            List<Rule> list = new List<Rule>();
            // Both chains must be non-null. Merging is linear because each input is already
            // sorted.
            Rule a = chain1.head();
            Rule b = chain2.head();
            while (a != null || b != null) {
                if (useFirst(a, b)) {
                    list.Add(a);
                    a = a.getNext();
                } else {
                    list.Add(b);
                    b = b.getNext();
                }
            }
            return list;
        }

        /**
         * Output the expression tree for all the template rules in the mode
         */

        public override void explainTemplateRules(ExpressionPresenter @out) {
            base.explainTemplateRules(@out);
        }

        /// <summary>
        /// An unknown kind gives the empty string.
        /// </summary>
        public static string typeName(int type) {
            switch (type) {
                case Type.DOCUMENT:
                    return "document-node()";
                case Type.ELEMENT:
                    return "element()";
                case Type.ATTRIBUTE:
                    return "attribute()";
                case Type.TEXT:
                    return "text()";
                case Type.COMMENT:
                    return "comment()";
                case Type.PROCESSING_INSTRUCTION:
                    return "processing-instruction()";
                case Type.NAMESPACE:
                    return "namespace-node()";
                default:
                    return "";
            }
        }

        public record RuleChainOptimizationData(IDictionary<Precondition, IList<RuleEE>> preconditions, ISet<Characteristic> characteristics) {
        }
    }
}
