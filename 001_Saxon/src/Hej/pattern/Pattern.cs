namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An XSLT match pattern: a pseudo-expression that decides whether an item matches. Evaluated as an
    /// expression it yields whether the context item matches; its item type is the type of the items it
    /// can match.
    /// </summary>
    public abstract class Pattern : Expression
    {
        private string originalText;
        private bool recoverable = true;

        /// <summary>True if the pattern refers to local variables (which then need slots in the frame).</summary>
        public static bool patternContainsVariable(Pattern pattern) =>
            pattern != null && (pattern.getDependencies() & StaticProperty.DEPENDS_ON_LOCAL_VARIABLES) != 0;

        /// <summary>Parse a match pattern in a static context, with the pattern parser the configuration supplies.</summary>
        public static Pattern make(string pattern, StaticContext env, PackageData packageData)
        {
            Pattern p = (Pattern)env.getConfiguration().newExpressionParser("PATTERN", false, env)
                .parse(pattern, 0, expr.parser.Tokenizer.END_OF_INPUT, env);
            ExpressionTool.setDeepRetainedStaticContext(p, env.makeRetainedStaticContext());
            return (Pattern)p.simplify();
        }

        /// <summary>True if the item matches the pattern, the context supplying variables and the like.</summary>
        public abstract bool matches(Item item, XPathContext context);

        /// <summary>As <see cref="matches"/>, but an absent item (null) matches nothing.</summary>
        public virtual bool matchesItem(Item item, XPathContext context) => item != null && matches(item, context);

        /// <summary>
        /// True if the node matches, where an anchor pattern within this pattern stands for
        /// <paramref name="anchor"/> (the node from which a streamed selection starts).
        /// </summary>
        public virtual bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context) => matches(node, context);

        /// <summary>True if the pattern matches exactly the items of the current group.</summary>
        public virtual bool matchesCurrentGroup() => false;

        /// <summary>The kinds of item the pattern can match.</summary>
        public abstract UType getUType();

        /// <summary>The fingerprint of the name every matching node has, or -1 if there is no single one.</summary>
        public virtual int getFingerprint() => -1;

        /// <summary>The priority a template rule with this pattern has when none is given.</summary>
        public virtual double getDefaultPriority() => 0.5;

        /// <summary>True if matching a streamed node needs no look at its descendants or following nodes.</summary>
        public virtual bool isMotionless() => true;

        /// <summary>Whether a dynamic error in matching may be taken as a non-match; a pattern that drives streaming is not (matching here never suppresses errors).</summary>
        public void setRecoverable(bool recoverable) => this.recoverable = recoverable;

        public string getOriginalText() => originalText;

        public void setOriginalText(string text) => originalText = text;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override Item evaluateItem(XPathContext context) => BooleanValue.get(matchesItem(context.getContextItem(), context));

        public override SequenceIterator iterate(XPathContext context) => evaluateItem(context).iterate();

        public override bool effectiveBooleanValue(XPathContext context) => matchesItem(context.getContextItem(), context);

        public override string ToString() => originalText ?? toShortString();
    }
}
