namespace Saxon.Hej.functions
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>An anonymous function item of one argument whose result is computed by a delegate.</summary>
    public class SimpleUnaryFunction : CallableFunction
    {
        public delegate Sequence Lambda(Sequence arg);

        public SimpleUnaryFunction(Lambda lambda, SequenceType argType, SequenceType resultType)
            : base((context, args) => lambda(args[0]), new SpecificFunctionType(new[] { argType }, resultType))
        {
        }
    }
}
