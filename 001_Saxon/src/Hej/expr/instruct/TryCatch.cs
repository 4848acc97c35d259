namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// xsl:try (and XQuery try/catch): the result of the try expression, or, if a dynamic error
    /// occurs while evaluating it, the result of the first catch clause whose name test matches the
    /// error code, with nothing of the failed try's output kept.
    /// </summary>
    public class TryCatch : Instruction
    {
        public override string getStreamerName() => "TryCatch";

        private readonly Operand tryOp;
        private readonly List<CatchClause> catchClauses = new List<CatchClause>();

        /// <summary>A catch clause: the error codes it handles, and the expression evaluated when it does.</summary>
        public class CatchClause
        {
            public QNameTest nameTest;
            public Operand catchOp;
        }

        public TryCatch(Expression tryExpr)
        {
            tryOp = new Operand(this, tryExpr, OperandRole.SAME_FOCUS_ACTION);
        }

        public override string getExpressionName() => "try";

        /// <summary>Export the try expression, then each catch clause as a catch element with its error name test.</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            getTryExpr().export(@out);
            foreach (CatchClause c in catchClauses)
            {
                @out.startElement("catch");
                @out.emitAttribute("errors", c.nameTest.ToString());
                c.catchOp.getChildExpression().export(@out);
                @out.endElement();
            }
            @out.endElement();
        }

        public void addCatchExpression(QNameTest test, Expression catchExpr)
        {
            catchClauses.Add(new CatchClause { nameTest = test, catchOp = new Operand(this, catchExpr, Choose.CHOICE_ACTION) });
        }

        public Expression getTryExpr() => tryOp.getChildExpression();

        public List<CatchClause> getCatchClauses() => catchClauses;

        protected override bool mayBeUpdating(Operand operand) => true;

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand> { tryOp };
            catchClauses.ForEach(c => list.Add(c.catchOp));
            return list;
        }

        public override int getImplementationMethod() => ITERATE_METHOD | PROCESS_METHOD;

        public override type.ItemType getItemType() => getTryExpr().getItemType();

        /// <summary>The catch clause for the error, with a context in which the error is the current one; rethrows if none matches.</summary>
        private Expression handle(XPathException err, XPathContext context, out XPathContextMajor c2)
        {
            if (err.isGlobalError())
            {
                throw err;
            }
            StructuredQName code = err.getErrorCodeQName() ?? new StructuredQName("err", NamespaceUri.of("http://www.w3.org/2005/xqt-errors"), "FOER0000");
            foreach (CatchClause clause in catchClauses)
            {
                if (clause.nameTest.matches(code))
                {
                    c2 = context.newContext();
                    c2.setCurrentException(err);
                    return clause.catchOp.getChildExpression();
                }
            }
            throw err;
        }

        public override void process(Outputter output, XPathContext context)
        {
            OutputterEventBuffer buffer = new OutputterEventBuffer();
            buffer.setPipelineConfiguration(output.getPipelineConfiguration());
            try
            {
                getTryExpr().process(buffer, context);
            }
            catch (XPathException err)
            {
                handle(err, context, out XPathContextMajor c2).process(output, c2);
                return;
            }
            buffer.replay(output);
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            try
            {
                return SequenceTool.toGroundedValue(getTryExpr().iterate(context)).iterate();
            }
            catch (XPathException err)
            {
                return handle(err, context, out XPathContextMajor c2).iterate(c2);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            TryCatch t = new TryCatch(getTryExpr().copy(rebindings));
            catchClauses.ForEach(c => t.addCatchExpression(c.nameTest, c.catchOp.getChildExpression().copy(rebindings)));
            ExpressionTool.copyLocationInfo(this, t);
            return t;
        }
    }
}
