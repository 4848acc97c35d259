namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>xsl:perform-sort: the sequence selected (or given by the content) in the order of the xsl:sort children.</summary>
    public class XSLPerformSort : XSLSequence
    {
        public override void validate(ComponentDeclaration decl)
        {
            // xsl:sort children must come before any other content.
            XSLForEachGroup.checkSortComesFirst(this);
            bool hasSort = false;
            foreach (NodeInfo child in children())
            {
                hasSort |= child is XSLSort;
                // With select, the content supplies no items, so only xsl:sort and xsl:fallback
                // may appear.
                if (getSelectExpression() != null && !(child is XSLSort || child is XSLFallback))
                {
                    compileError("An xsl:perform-sort with a select attribute may contain only xsl:sort and xsl:fallback", "XTSE1040");
                }
            }
            // At least one sort key is required, whether or not select is present.
            if (!hasSort)
            {
                compileError("xsl:perform-sort must contain at least one xsl:sort", "XTSE0010");
            }
            setSelectExpression(typeCheck("select", getSelectExpression()));
        }

        /// <summary>
        /// Without select, the items produced by the sequence constructor are what gets sorted.
        /// </summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl) =>
            XSLSort.makeSortedSequence(this, getSelectExpression() ?? compileSequenceConstructor(exec, decl, false), exec, decl);
    }
}
