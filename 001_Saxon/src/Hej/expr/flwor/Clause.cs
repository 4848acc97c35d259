namespace Saxon.Hej.expr.flwor
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;

    /// <summary>
    /// A clause of a FLWOR expression. Its subexpressions are held by the clause until the clause is given to
    /// a FLWOR expression, and from then on by operands of that expression. At run time the clause turns the
    /// tuple stream of the clauses before it into its own, binding its variables in the stack frame.
    /// </summary>
    public abstract class Clause
    {
        private readonly List<Expression> pending = new List<Expression>();
        private readonly List<OperandRole> roles = new List<OperandRole>();
        private Operand[] ops;

        /// <summary>Add a subexpression (possibly null, to be set later), returning its index.</summary>
        protected int addChild(Expression child, OperandRole role)
        {
            pending.Add(child);
            roles.Add(role);
            return pending.Count - 1;
        }

        protected Expression getChild(int i) => ops == null ? pending[i] : ops[i].getChildExpression();

        protected void setChild(int i, Expression child)
        {
            if (ops == null)
            {
                pending[i] = child;
            }
            else
            {
                ops[i].setChildExpression(child);
            }
        }

        /// <summary>Make the subexpressions operands of the FLWOR expression; evaluated once per tuple when <paramref name="repeated"/>.</summary>
        internal void attach(FLWORExpression flwor, bool repeated)
        {
            ops = new Operand[pending.Count];
            for (int i = 0; i < ops.Length; i++)
            {
                OperandRole r = roles[i];
                ops[i] = new Operand(flwor, pending[i], repeated ? new OperandRole(r.getProperties() | OperandRole.HIGHER_ORDER, r.getUsage(), r.getRequiredType()) : r);
            }
        }

        /// <summary>The subexpressions present, as operands of the FLWOR expression.</summary>
        public IEnumerable<Operand> operands()
        {
            foreach (Operand o in ops)
            {
                if (o.getChildExpression() != null)
                {
                    yield return o;
                }
            }
        }

        /// <summary>The variables the clause binds in each tuple it delivers.</summary>
        public abstract LocalVariableBinding[] getRangeVariables();

        /// <summary>The tuple stream of this clause, reading the tuples of the clauses before it from <paramref name="source"/>.</summary>
        public abstract TuplePull getPullStream(TuplePull source, XPathContext context);

        /// <summary>A copy, not yet in a FLWOR expression, with new variables entered in the rebinding map.</summary>
        public abstract Clause copy(RebindingMap rebindings);

        /// <summary>The cardinality of the clause's tuple stream, given that of its input.</summary>
        public virtual int getTupleCardinality(int input) => input;

        /// <summary>The keyword of the clause, for diagnostics.</summary>
        public abstract string getClauseName();

        public virtual void typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            foreach (Operand o in operands())
            {
                o.typeCheck(visitor, contextInfo);
            }
        }

        /// <summary>A new variable like the given one (or null), entered in the rebinding map.</summary>
        protected static LocalVariableBinding copyBinding(LocalVariableBinding b, RebindingMap rebindings)
        {
            if (b == null)
            {
                return null;
            }
            LocalVariableBinding copy = new LocalVariableBinding(b.getVariableQName(), b.getRequiredType());
            copy.setSlotNumber(b.getLocalSlotNumber());
            rebindings.put(b, copy);
            return copy;
        }

        /// <summary>The non-null variables of those given.</summary>
        protected static LocalVariableBinding[] present(params LocalVariableBinding[] bindings) => System.Array.FindAll(bindings, b => b != null);
    }
}
