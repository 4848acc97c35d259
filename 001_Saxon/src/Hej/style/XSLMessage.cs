namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:message: a message built from select and the content, sent to the message handler; with terminate="yes", the transformation stops.</summary>
    public class XSLMessage : StyleElement
    {
        private Expression select, terminate, errorCode;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "select": select = makeExpression(att.getValue(), att); break;
                    // terminate and error-code are attribute value templates, so their values are
                    // only known at run time.
                    case "terminate": terminate = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "error-code": errorCode = makeAttributeValueTemplate(att.getValue(), att); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Expression content = compileSequenceConstructor(exec, decl, false);
            // With select, its result comes first and the content's follows in one block; without
            // select, the content alone makes the message.
            MessageInstr message = new MessageInstr(select == null ? content : Block.makeBlock(new[] { select, content }), terminate, errorCode);
            message.setRetainedStaticContext(makeRetainedStaticContext());
            return message;
        }
    }
}
