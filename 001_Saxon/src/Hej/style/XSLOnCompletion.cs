namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;

    /// <summary>xsl:on-completion of xsl:iterate, and the base of xsl:break: a select expression or content.</summary>
    public class XSLOnCompletion : XSLSequence
    {
        /// <summary>Nothing in the sequence constructor of the parent: the parent compiles the element itself (compileContent).</summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl) => null;

        /// <summary>The select expression, or the content.</summary>
        public Expression compileContent(Compilation exec, ComponentDeclaration decl) => getSelectExpression() ?? compileSequenceConstructor(exec, decl, false);

        public override bool isInstruction() => false;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLIterate;

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is XSLIterate))
            {
                compileError("xsl:on-completion must be a child of xsl:iterate", "XTSE0010");
            }
            base.validate(decl);
        }
    }
}
