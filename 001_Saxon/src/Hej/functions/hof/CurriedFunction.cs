namespace Saxon.Hej.functions.hof
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A function with some arguments of another function already bound: the result of partial application.
    /// The remaining arguments, in order, fill the argument positions listed in the slots.
    /// </summary>
    public class CurriedFunction : AbstractFunction
    {
        private readonly FunctionItem targetFunction;
        private readonly Sequence[] boundValues;
        private readonly int[] slots;

        /// <param name="targetFunction">the function partially applied</param>
        /// <param name="boundValues">a value for each argument of the target; null for those left open</param>
        /// <param name="slots">the argument positions of the target that the new function's arguments fill</param>
        public CurriedFunction(FunctionItem targetFunction, Sequence[] boundValues, int[] slots)
        {
            this.targetFunction = targetFunction;
            this.boundValues = boundValues;
            this.slots = slots;
        }

        public FunctionItem getTargetFunction() => targetFunction;

        public override int getArity() => slots.Length;

        /// <summary>A partially applied function is anonymous.</summary>
        public override StructuredQName getFunctionName() => null;

        public override string getDescription() => "partially-applied " + targetFunction.getDescription();

        public override FunctionItemType getFunctionItemType()
        {
            FunctionItemType type = targetFunction.getFunctionItemType();
            SequenceType[] targetArgs = type.getArgumentTypes();
            SequenceType[] args = new SequenceType[slots.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                args[i] = targetArgs == null ? SequenceType.ANY_SEQUENCE : targetArgs[slots[i]];
            }
            return new SpecificFunctionType(args, type.getResultType() ?? SequenceType.ANY_SEQUENCE);
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Sequence[] full = (Sequence[])boundValues.Clone();
            for (int i = 0; i < slots.Length; i++)
            {
                full[slots[i]] = arguments[i];
            }
            return targetFunction.call(targetFunction.makeNewContext(context, null), full);
        }
    }
}
