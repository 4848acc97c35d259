namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// An xsl:with-param element of a template call, xsl:next-iteration, or similar: the name of
    /// the parameter, the expression giving its value, and whether it is a tunnel parameter.
    /// </summary>
    public class WithParam
    {
        public static readonly WithParam[] EMPTY_ARRAY = new WithParam[0];

        private Operand selectOp;
        private Expression pendingSelect;
        private StructuredQName variableQName;
        private SequenceType requiredType = SequenceType.ANY_SEQUENCE;
        private bool tunnel;
        private bool typeChecked;
        private int slotNumber = -1;

        public WithParam()
        {
        }

        public WithParam(StructuredQName name, Expression select, bool tunnel)
        {
            variableQName = name;
            this.tunnel = tunnel;
            pendingSelect = select;
        }

        /// <summary>Set the expression giving the value; the operand is owned by the given instruction.</summary>
        public void setSelectExpression(Expression parent, Expression select)
        {
            selectOp = new Operand(parent, select, OperandRole.NAVIGATE);
            pendingSelect = null;
        }

        public Expression getSelectExpression() => selectOp?.getChildExpression() ?? pendingSelect;

        public StructuredQName getVariableQName() => variableQName;

        public void setVariableQName(StructuredQName name)
        {
            variableQName = name;
        }

        public SequenceType getRequiredType() => requiredType;

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
        }

        public bool isTunnelParam() => tunnel;

        /// <summary>Export the parameters of a call: each a withParam element naming the parameter, holding its value.</summary>
        public static void exportParameters(WithParam[] actual, WithParam[] tunnel, Saxon.Hej.trace.ExpressionPresenter @out)
        {
            foreach (WithParam p in actual.Concat(tunnel))
            {
                @out.startElement("withParam");
                @out.emitAttribute("name", p.variableQName);
                @out.emitAttribute("slot", p.slotNumber.ToString());
                @out.emitAttribute("as", p.requiredType.toExportString());
                @out.emitAttribute("flags", (p.tunnel ? "t" : "") + (p.typeChecked ? "c" : ""));
                p.getSelectExpression().export(@out);
                @out.endElement();
            }
        }

        public void setTunnel(bool tunnel)
        {
            this.tunnel = tunnel;
        }

        /// <summary>True if the value is known statically to match the type of the receiving parameter.</summary>
        public bool isTypeChecked() => typeChecked;

        public void setTypeChecked(bool isChecked)
        {
            typeChecked = isChecked;
        }

        /// <summary>The slot of the receiving parameter (for xsl:next-iteration), or -1.</summary>
        public int getSlotNumber() => slotNumber;

        public void setSlotNumber(int slot)
        {
            slotNumber = slot;
        }

        /// <summary>The value of the parameter, evaluated eagerly.</summary>
        public Sequence getSelectValue(XPathContext context) => ExpressionTool.eagerEvaluate(getSelectExpression(), context);

        /// <summary>Add the operands of the parameters to a list of operands of the parent instruction.</summary>
        public static void gatherOperands(Expression parent, WithParam[] parameters, IList<Operand> list)
        {
            foreach (WithParam w in parameters)
            {
                if (w.selectOp == null || w.selectOp.getParentExpression() != parent)
                {
                    w.setSelectExpression(parent, w.getSelectExpression());
                }
                list.Add(w.selectOp);
            }
        }

        /// <summary>Copies of the parameters, for a copy of the parent instruction.</summary>
        public static WithParam[] copy(Expression parent, WithParam[] parameters, RebindingMap rebindings)
        {
            WithParam[] result = new WithParam[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                WithParam w = parameters[i];
                WithParam c = new WithParam(w.variableQName, w.getSelectExpression().copy(rebindings), w.tunnel);
                c.setSelectExpression(parent, c.getSelectExpression());
                c.requiredType = w.requiredType;
                c.typeChecked = w.typeChecked;
                c.slotNumber = w.slotNumber;
                result[i] = c;
            }
            return result;
        }
    }
}
