namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;

    /// <summary>xsl:where-populated: the result of the content, less the items deemed empty (childless documents and elements, zero-length strings and nodes, empty maps and arrays).</summary>
    public class XSLWherePopulated : StyleElement
    {
        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        public override Expression compile(Compilation exec, ComponentDeclaration decl) =>
            new WherePopulated(compileSequenceConstructor(exec, decl, false));
    }
}
