namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.trace;

    /// <summary>The action of a rule in a mode: a template rule, a built-in rule, an accumulator rule, ...</summary>
    public interface RuleTarget
    {
        void export(ExpressionPresenter presenter);

        /// <summary>Note a rule that has this as its action.</summary>
        void registerRule(Rule rule);
    }
}
