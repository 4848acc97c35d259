namespace Saxon.Hej.expr
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>A fixed list of operands of one expression, such as the arguments of a call or the members of an array constructor.</summary>
    public sealed class OperandArray : IEnumerable<Operand>
    {
        private readonly Operand[] operandArray;

        /// <summary>One operand for each expression, all with the same role.</summary>
        public OperandArray(Expression parent, IList<Expression> children, OperandRole role)
        {
            operandArray = new Operand[children.Count];
            for (int i = 0; i < operandArray.Length; i++)
            {
                operandArray[i] = new Operand(parent, children[i], role);
            }
        }

        /// <summary>An array over existing operands.</summary>
        public OperandArray(Operand[] operands)
        {
            operandArray = operands;
        }

        /// <summary>A copy of the array of operands (the operands themselves are shared).</summary>
        public Operand[] copy() => (Operand[])operandArray.Clone();

        public Operand getOperand(int n) => operandArray[n];

        public Expression getOperandExpression(int n) => operandArray[n].getChildExpression();

        public int getNumberOfOperands() => operandArray.Length;

        /// <summary>The child expressions, in order.</summary>
        public Expression[] getExpressions() => System.Array.ConvertAll(operandArray, o => o.getChildExpression());

        public IEnumerator<Operand> GetEnumerator() => ((IEnumerable<Operand>)operandArray).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
