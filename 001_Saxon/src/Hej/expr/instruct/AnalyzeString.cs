namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.regex;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>
    /// xsl:analyze-string: the string is split by the regex into matching and non-matching substrings,
    /// each processed in turn with the substring as context item (position() and last() counting the
    /// substrings) by the matching or non-matching action; during the matching action the captured groups
    /// of the match are the current captured substrings of the dynamic context (read by regex-group()).
    /// </summary>
    public class AnalyzeString : Instruction, ContextSwitchingExpression
    {
        private readonly Operand selectOp, regexOp, flagsOp, matchingOp, nonMatchingOp;

        public AnalyzeString(Expression select, Expression regex, Expression flags, Expression matching, Expression nonMatching)
        {
            selectOp = new Operand(this, select, OperandRole.SINGLE_ATOMIC);
            regexOp = new Operand(this, regex, OperandRole.SINGLE_ATOMIC);
            flagsOp = new Operand(this, flags, OperandRole.SINGLE_ATOMIC);
            matchingOp = new Operand(this, matching ?? Literal.makeEmptySequence(), OperandRole.FOCUS_CONTROLLED_ACTION);
            nonMatchingOp = new Operand(this, nonMatching ?? Literal.makeEmptySequence(), OperandRole.FOCUS_CONTROLLED_ACTION);
        }

        public override string getExpressionName() => "analyzeString";

        public Expression getSelectExpression() => selectOp.getChildExpression();

        public Expression getActionExpression() => matchingOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(selectOp, regexOp, flagsOp, matchingOp, nonMatchingOp);

        public override type.ItemType getItemType() =>
            type.Type.getCommonSuperType(matchingOp.getChildExpression().getItemType(), nonMatchingOp.getChildExpression().getItemType());

        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        public override bool mayCreateNewNodes() => true;

        /// <summary>
        /// The substrings of the input, with a context whose focus runs over them; the captured groups of
        /// each match (null for a non-matching substring) are in the array at the substring's position.
        /// </summary>
        private XPathContextMajor analyze(XPathContext context, out List<UnicodeString[]> groups)
        {
            string flags = flagsOp.getChildExpression().evaluateAsString(context).ToString();
            RegularExpression re;
            try
            {
                re = context.getConfiguration().compileRegularExpression(regexOp.getChildExpression().evaluateAsString(context), flags, "XP30", null);
            }
            catch (XPathException e)
            {
                throw new XPathException(e.Message, e.getErrorCodeQName()?.getLocalPart() == "FORX0001" ? "XTDE1145" : "XTDE1140", getLocation());
            }
            if (re.matchesEmptyString())
            {
                throw new XPathException("The regular expression of xsl:analyze-string must not match a zero-length string", "XTDE1150", getLocation());
            }
            RegexIterator iter = re.analyze(getSelectExpression().evaluateAsString(context));
            List<StringValue> parts = new List<StringValue>();
            groups = new List<UnicodeString[]>();
            for (StringValue s; (s = iter.next()) != null;)
            {
                parts.Add(s);
                UnicodeString[] g = null;
                if (iter.isMatching())
                {
                    g = new UnicodeString[iter.getNumberOfGroups() + 1];
                    for (int i = 0; i < g.Length; i++)
                    {
                        g[i] = iter.getRegexGroup(i);
                    }
                }
                groups.Add(g);
            }
            XPathContextMajor c2 = context.newContext();
            c2.trackFocus(new ListIterator.Of<StringValue>(parts));
            return c2;
        }

        /// <summary>Set the captured groups of the current substring in the context and give the action for it.</summary>
        private Expression select(XPathContextMajor c2, List<UnicodeString[]> groups)
        {
            UnicodeString[] g = groups[c2.getCurrentIterator().position() - 1];
            c2.setCurrentRegexGroups(g);
            return (g == null ? nonMatchingOp : matchingOp).getChildExpression();
        }

        public override void process(Outputter output, XPathContext context)
        {
            XPathContextMajor c2 = analyze(context, out List<UnicodeString[]> groups);
            while (c2.getCurrentIterator().next() != null)
            {
                select(c2, groups).process(output, c2);
            }
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            XPathContextMajor c2 = analyze(context, out List<UnicodeString[]> groups);
            return new MappingIterator(c2.getCurrentIterator(), new SequenceMapper.Lambda(item => select(c2, groups).iterate(c2)));
        }

        public override Expression copy(RebindingMap rebindings)
        {
            AnalyzeString a = new AnalyzeString(getSelectExpression().copy(rebindings), regexOp.getChildExpression().copy(rebindings),
                flagsOp.getChildExpression().copy(rebindings), matchingOp.getChildExpression().copy(rebindings), nonMatchingOp.getChildExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }
    }
}
