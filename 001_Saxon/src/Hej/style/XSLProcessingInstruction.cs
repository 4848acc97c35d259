namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;

    /// <summary>xsl:processing-instruction: a processing instruction with the name given and simple content.</summary>
    public class XSLProcessingInstruction : XSLComment
    {
        protected override bool hasName() => true;

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => new ProcessingInstruction(name, makeSimpleContent(select, null, exec, decl));
    }
}
