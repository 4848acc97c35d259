namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// xsl:message: the content is built into a document and passed to the transformation's message
    /// handler (by default, the logger); with terminate="yes" the transformation then fails with
    /// the message's error code.
    /// </summary>
    public class MessageInstr : Instruction
    {
        private static readonly NamespaceUri ERR = NamespaceUri.of("http://www.w3.org/2005/xqt-errors");

        private readonly Operand selectOp;
        private readonly Operand terminateOp;
        private readonly Operand errorCodeOp;

        /// <summary>A message with the given content; terminate and errorCode give strings ("yes"/"no", and an EQName or lexical QName), or are null.</summary>
        public MessageInstr(Expression select, Expression terminate, Expression errorCode)
        {
            selectOp = new Operand(this, select, OperandRole.SAME_FOCUS_ACTION);
            // An absent terminate means "no". An absent error code means err:XTMM9000, written as
            // an EQName so that it parses without any namespace bindings.
            terminateOp = new Operand(this, terminate ?? new StringLiteral("no"), OperandRole.SINGLE_ATOMIC);
            errorCodeOp = new Operand(this, errorCode ?? new StringLiteral("Q{" + ERR + "}XTMM9000"), OperandRole.SINGLE_ATOMIC);
        }

        public override string getExpressionName() => "message";

        public Expression getSelect() => selectOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(selectOp, terminateOp, errorCodeOp);

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {}, ("select", getSelect()), ("terminate", terminateOp.getChildExpression()), ("error", errorCodeOp.getChildExpression()));

        protected internal override int computeCardinality() => StaticProperty.EMPTY;

        public override void process(Outputter output, XPathContext context)
        {
            Controller controller = context.getController();
            Builder builder = controller.makeBuilder();
            ComplexContentOutputter cco = new ComplexContentOutputter(builder);
            // The content is built into a separate document before terminate is evaluated. So the
            // select expression has already run when an invalid terminate value is reported.
            cco.open();
            cco.startDocument(ReceiverOption.NONE);
            getSelect().process(cco, context);
            cco.endDocument();
            cco.close();
            NodeInfo content = builder.getCurrentRoot();
            // The value is trimmed. "yes", "true" and "1" terminate, and "no", "false" and "0" do
            // not. Any other value fails with XTDE0030 before the message is delivered.
            string t = terminateOp.getChildExpression().evaluateAsString(context).ToString().Trim();
            bool terminate = t == "yes" || t == "true" || t == "1";
            if (!terminate && t != "no" && t != "false" && t != "0")
            {
                throw new XPathException("The terminate attribute of xsl:message must be yes or no", "XTDE0030", getLocation());
            }
            string codeString = errorCodeOp.getChildExpression().evaluateAsString(context).ToString();
            StructuredQName code;
            try
            {
                // A lexical QName is resolved against the retained static context, or against an
                // empty map when there is none. A code that cannot be parsed falls back to
                // err:XTMM9000 instead of failing the instruction.
                code = StructuredQName.fromLexicalQName(codeString, false, 1, getRetainedStaticContext() ?? (NamespaceResolver)NamespaceMap.emptyMap());
            }
            catch (XPathException)
            {
                code = new StructuredQName("err", ERR, "XTMM9000");
            }
            Message message = new Message(content, code, terminate, getLocation());
            if (controller is XsltController xc)
            {
                // The counter is incremented for the code before the message is delivered, so the
                // count includes messages whose handler throws.
                xc.incrementMessageCounter(code);
                if (xc.getMessageHandler() != null)
                {
                    xc.getMessageHandler()(message);
                }
                else
                {
                    context.getConfiguration().getLogger().info(message.getStringValue());
                }
            }
            else
            {
                context.getConfiguration().getLogger().info(message.getStringValue());
            }
            // The exception is thrown only after the handler or logger has received the message.
            // It carries the same error code as the message.
            if (terminate)
            {
                XPathException e = new XPathException("Processing terminated by xsl:message: " + message.getStringValue());
                e.setErrorCodeQName(code);
                e.setLocator(getLocation());
                throw e;
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            MessageInstr m = new MessageInstr(getSelect().copy(rebindings), terminateOp.getChildExpression().copy(rebindings),
                errorCodeOp.getChildExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, m);
            return m;
        }
    }
}
