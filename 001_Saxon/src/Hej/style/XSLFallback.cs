namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;

    /// <summary>xsl:fallback: its content is used only in place of an instruction this processor does not implement, and is otherwise ignored.</summary>
    public class XSLFallback : StyleElement
    {
        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => null;
    }
}
