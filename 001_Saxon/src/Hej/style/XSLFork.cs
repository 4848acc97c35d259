namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;

    /// <summary>xsl:fork: its xsl:sequence children (or xsl:for-each-group) evaluated in turn, the results concatenated.</summary>
    public class XSLFork : StyleElement
    {
        public override bool isInstruction() => true;

        public override void validate(ComponentDeclaration decl)
        {
            foreach (NodeInfo child in children())
            {
                if (!(child is XSLSequence || child is XSLForEachGroup || child is XSLFallback))
                {
                    compileError("Only xsl:sequence, xsl:for-each-group and xsl:fallback are allowed within xsl:fork", "XTSE0010");
                }
            }
        }

        protected internal override bool mayContainSequenceConstructor() => true;

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => compileSequenceConstructor(exec, decl, false);
    }
}
