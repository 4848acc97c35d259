namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>A call on a function: the function is found by <see cref="getTargetFunction(XPathContext)"/> and called with the argument values.</summary>
    public abstract class FunctionCall : Expression
    {
        private Operand[] operanda;

        /// <summary>Sets the argument expressions, one operand each with the role the target gives it.</summary>
        public void setArguments(Expression[] args)
        {
            operanda = new Operand[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                operanda[i] = new Operand(this, args[i], getOperandRole(i));
            }
        }

        /// <summary>The role of argument i; by default inspected.</summary>
        protected virtual OperandRole getOperandRole(int i) => OperandRole.INSPECT;

        public abstract StructuredQName getFunctionName();

        /// <summary>The function to call in this dynamic context.</summary>
        public abstract FunctionItem getTargetFunction(XPathContext context);

        public int getArity() => operanda.Length;

        public Expression getArg(int n) => operanda[n].getChildExpression();

        /// <summary>Replace argument n.</summary>
        public void setArg(int n, Expression child)
        {
            operanda[n].setChildExpression(child);
        }

        /// <summary>Export as an element named after the expression, with the function name and the arguments.</summary>
        protected void exportCall(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("name", getFunctionName());
            foreach (Operand arg in operanda)
            {
                arg.getChildExpression().export(@out);
            }
            @out.endElement();
        }

        /// <summary>Copies of the arguments, for a copy of the call.</summary>
        protected Expression[] copyArguments(RebindingMap rebindings) => System.Array.ConvertAll(operanda, o => o.getChildExpression().copy(rebindings));

        public Expression[] getArguments()
        {
            Expression[] args = new Expression[operanda.Length];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = operanda[i].getChildExpression();
            }
            return args;
        }

        public override IEnumerable<Operand> operands() => operanda;

        /// <summary>The argument operands.</summary>
        public OperandArray getOperanda() => new OperandArray(operanda);

        /// <summary>The argument values: each argument evaluated in full.</summary>
        protected Sequence[] evaluateArguments(XPathContext context) => evaluateArguments(context, false);

        /// <summary>The argument values; if streamable, the first argument is the streamed one and is left unevaluated (null).</summary>
        public Sequence[] evaluateArguments(XPathContext context, bool streamable)
        {
            Sequence[] values = new Sequence[operanda.Length];
            for (int i = streamable ? 1 : 0; i < values.Length; i++)
            {
                values[i] = ExpressionTool.eagerEvaluate(operanda[i].getChildExpression(), context);
            }
            return values;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            try
            {
                return getTargetFunction(context).call(context, evaluateArguments(context)).iterate();
            }
            catch (XPathException e)
            {
                throw e.maybeWithLocation(getLocation());
            }
        }

        public override Item evaluateItem(XPathContext context)
        {
            try
            {
                return getTargetFunction(context).call(context, evaluateArguments(context)).head();
            }
            catch (XPathException e)
            {
                throw e.maybeWithLocation(getLocation());
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FunctionCall f) || f.GetType() != GetType() || f.getArity() != getArity() || !Equals(getFunctionName(), f.getFunctionName()))
            {
                return false;
            }
            for (int i = 0; i < operanda.Length; i++)
            {
                if (!getArg(i).isEqual(f.getArg(i)))
                {
                    return false;
                }
            }
            return true;
        }

        protected internal override int computeHashCode()
        {
            int h = getFunctionName() == null ? 0 : getFunctionName().GetHashCode();
            foreach (Operand o in operanda)
            {
                h = h * 31 + o.getChildExpression().GetHashCode();
            }
            return h;
        }

        /// <summary>The call in XPath syntax, e.g. fn:concat($a, 'x').</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(getFunctionName() == null ? "$f" : getFunctionName().getDisplayName()).Append('(');
            for (int i = 0; i < operanda.Length; i++)
            {
                sb.Append(i == 0 ? "" : ", ").Append(getArg(i));
            }
            return sb.Append(')').ToString();
        }
    }
}
