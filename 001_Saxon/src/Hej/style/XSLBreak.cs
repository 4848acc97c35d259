namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.tree.linked;

    /// <summary>xsl:break: ends the innermost xsl:iterate, after delivering the value of its select expression or content.</summary>
    public class XSLBreak : XSLSequence
    {
        public override void validate(ComponentDeclaration decl)
        {
            XSLNextIteration.checkTailPosition(this);
            base.validate(decl);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl) =>
            new BreakInstr(getSelectExpression() ?? compileSequenceConstructor(exec, decl, false));
    }
}
