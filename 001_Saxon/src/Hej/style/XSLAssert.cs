namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:assert: when assertions are enabled, a dynamic error (with the message of select or the content) if the test is false.</summary>
    public class XSLAssert : StyleElement
    {
        private Expression test, select, errorCode;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "test": test = makeExpression(att.getValue(), att); break;
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "error-code": errorCode = makeAttributeValueTemplate(att.getValue(), att); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (test == null)
            {
                reportAbsence("test");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            test = typeCheck("test", test);
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // With assertions disabled, the instruction compiles to nothing, and test and message
            // are never evaluated.
            if (!exec.getCompilerInfo().isAssertionsEnabled())
            {
                return null;
            }
            Expression message = select ?? compileSequenceConstructor(exec, decl, false);
            // The message is terminating ("yes"). Without error-code, the error is XTMM9001 in the
            // standard error namespace.
            Expression fail = new MessageInstr(message, new StringLiteral("yes"), errorCode ?? new StringLiteral("Q{http://www.w3.org/2005/xqt-errors}XTMM9001"));
            // If the test is true, the result is empty. The literal true makes the failure branch
            // act as the otherwise case, so it must stay second.
            return new Choose(new[] { test, Literal.makeLiteral(value.BooleanValue.TRUE) }, new[] { Literal.makeEmptySequence(), fail });
        }
    }
}
