namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.trace;

    /// <summary>
    /// A rule of a mode: a pattern, the action taken for items it matches, and what decides
    /// between rules that match the same item: import precedence, priority, and declaration
    /// order (sequence). A template whose pattern is a union may give several rules, its parts.
    /// </summary>
    public class Rule
    {
        protected Pattern pattern;
        protected RuleTarget action;
        protected int precedence;
        protected int minImportPrecedence;
        protected double priority;
        protected Rule next;
        protected int sequence;
        protected int part;
        private bool alwaysMatches;
        private int rank;

        public Rule(Pattern p, RuleTarget o, int prec, int min, double prio, int seq, int part)
        {
            pattern = p;
            action = o;
            precedence = prec;
            minImportPrecedence = min;
            priority = prio;
            sequence = seq;
            this.part = part;
            o?.registerRule(this);
        }

        public Pattern getPattern() => pattern;

        public RuleTarget getAction() => action;

        public void setAction(RuleTarget action)
        {
            this.action = action;
        }

        public int getPrecedence() => precedence;

        /// <summary>The lowest import precedence of the modules this rule's module imports (the range xsl:apply-imports searches).</summary>
        public int getMinImportPrecedence() => minImportPrecedence;

        public double getPriority() => priority;

        /// <summary>The position of the rule's declaration in the mode, in declaration order.</summary>
        public int getSequence() => sequence;

        public int getPartNumber() => part;

        public Rule getNext() => next;

        public void setNext(Rule next)
        {
            this.next = next;
        }

        public void setRank(int rank)
        {
            this.rank = rank;
        }

        /// <summary>True if the pattern matches every item that can reach this rule's chain, so it need not be tested.</summary>
        public bool isAlwaysMatches() => alwaysMatches;

        /// <summary>Compare ranks (precedence, then priority, as the mode ranked them): positive if this rule ranks higher.</summary>
        public int compareRank(Rule other) => rank.CompareTo(other.rank);

        /// <summary>Compare precedence, then priority: positive if this rule ranks higher.</summary>
        public int compareComputedRank(Rule other) =>
            precedence != other.precedence ? precedence.CompareTo(other.precedence) : priority.CompareTo(other.priority);

        /// <summary>True if this rule must be tried before the other: higher precedence, priority, or later declaration.</summary>
        internal bool comesBefore(Rule other)
        {
            int c = compareComputedRank(other);
            return c > 0 || (c == 0 && sequence > other.sequence);
        }

        public bool matches(Item item, XPathContextMajor context) => pattern.matches(item, context);

        public void export(ExpressionPresenter @out)
        {
            @out.startElement("templateRule");
            @out.emitAttribute("prec", precedence.ToString());
            @out.emitAttribute("minPrec", minImportPrecedence.ToString());
            @out.emitAttribute("prio", priority.ToString(System.Globalization.CultureInfo.InvariantCulture));
            @out.emitAttribute("seq", sequence.ToString());
            if (part != 0)
            {
                @out.emitAttribute("part", part.ToString());
            }
            exportOtherProperties(@out);
            @out.setChildRole("match");
            pattern.export(@out);
            action.export(@out);
            @out.endElement();
        }

        /// <summary>Export any properties a subclass adds.</summary>
        public virtual void exportOtherProperties(ExpressionPresenter @out)
        {
        }
    }
}
