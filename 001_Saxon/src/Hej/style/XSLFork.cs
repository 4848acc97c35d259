namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:fork: its xsl:sequence children (or xsl:for-each-group) evaluated in turn, the results concatenated.</summary>
    public class XSLFork : StyleElement
    {
        public override bool isInstruction() => true;

        public override void validate(ComponentDeclaration decl)
        {
            // xsl:fallback is accepted here but contributes no prong when compiled.
            checkChildren(child => child is XSLSequence || child is XSLForEachGroup || child is XSLFallback, "Only xsl:sequence, xsl:for-each-group and xsl:fallback are allowed within xsl:fork");
        }

        protected internal override bool mayContainSequenceConstructor() => true;

        /// <summary>A Fork with one prong for each xsl:sequence or xsl:for-each-group child.</summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            List<Expression> prongs = new List<Expression>();
            foreach (NodeInfo child in children())
            {
                // Text nodes and xsl:fallback are skipped. Every other child element becomes one
                // prong, in document order, which fixes the order in which results are
                // concatenated.
                if (child is StyleElement se && !(se is XSLFallback))
                {
                    Expression prong = se.compile(exec, decl);
                    // A prong keeps its own retained static context if it has one. Otherwise it
                    // takes the one built from its child element.
                    prong.setRetainedStaticContext(prong.getLocalRetainedStaticContext() ?? se.makeRetainedStaticContext());
                    (prong as ForEachGroup)?.setInFork(true);
                    prongs.Add(prong);
                }
            }
            return new Fork(prongs.ToArray());
        }
    }
}
