namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:merge: the merge sources' items, merged in key order, processed group by group by xsl:merge-action.</summary>
    public class XSLMerge : StyleElement
    {
        public override bool isInstruction() => true;

        protected internal override bool mayContainFallback() => true;

        public override void validate(ComponentDeclaration decl)
        {
            int sources = 0, actions = 0;
            foreach (NodeInfo child in children())
            {
                if (child is XSLMergeSource)
                {
                    sources++;
                    // A source placed after the action is reported, once for each such source, but
                    // counting still goes on.
                    if (actions > 0)
                    {
                        compileError("xsl:merge-source must come before xsl:merge-action", "XTSE0010");
                    }
                }
                else if (child is XSLMergeAction)
                {
                    actions++;
                }
                else if (!(child is XSLFallback))
                {
                    compileError("Only xsl:merge-source, xsl:merge-action and xsl:fallback are allowed within xsl:merge", "XTSE0010");
                }
            }
            // No source at all, or no action or several, is an error. xsl:fallback children are
            // accepted here and skipped by compile.
            if (sources == 0 || actions != 1)
            {
                compileError("xsl:merge must have at least one xsl:merge-source and exactly one xsl:merge-action", "XTSE0010");
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            List<MergeInstr.MergeSource> sources = new List<MergeInstr.MergeSource>();
            Expression action = null;
            foreach (NodeInfo child in children())
            {
                if (child is XSLMergeSource s)
                {
                    sources.Add(s.makeMergeSource(exec, decl));
                }
                else if (child is XSLMergeAction a)
                {
                    // validate reports any count other than one; if compilation goes on anyway,
                    // the last action seen is the one kept.
                    action = a.compileSequenceConstructor(exec, decl, false);
                }
            }
            return new MergeInstr(sources.ToArray(), action);
        }
    }
}
