namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;

    /// <summary>An xsl:variable within a sequence constructor: it binds its value for the siblings that follow it.</summary>
    public class XSLLocalVariable : XSLGeneralVariable
    {
        public override bool isInstruction() => true;

        /// <summary>A let expression binding the variable over the compiled following siblings.</summary>
        public Expression compileLocalVariable(Compilation exec, ComponentDeclaration decl, Expression action)
        {
            LetExpression let = new LetExpression();
            let.setVariableQName(getVariableQName());
            let.setRequiredType(getSourceBinding().getDeclaredType() ?? value.SequenceType.ANY_SEQUENCE);
            let.setSequence(compileValue(exec, decl, "XTTE0570"));
            let.setAction(action);
            let.setLocation(allocateLocation());
            let.setRetainedStaticContext(makeRetainedStaticContext());
            getSourceBinding().fixupReferences(let);
            return let;
        }
    }
}
