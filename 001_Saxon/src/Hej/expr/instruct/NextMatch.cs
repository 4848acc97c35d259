namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.trans.rules;

    /// <summary>xsl:next-match: the context item is processed by the next best rule of the current mode after the current template rule.</summary>
    public class NextMatch : ApplyImports
    {
        public override string getExpressionName() => "nextMatch";

        public override string getStreamerName() => "NextMatch";

        protected override Rule findRule(Mode mode, Item item, Rule currentRule, XPathContext context) =>
            mode.getNextMatchRule(item, currentRule, context);
    }
}
