namespace Saxon.Hej.functions
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using SequenceType = Saxon.Hej.value.SequenceType;

    /// <summary>A function item of one argument, implemented by a delegate of that argument alone.</summary>
    public class SimpleUnaryFunction : CallableFunction
    {
        public delegate Sequence Lambda(Sequence arg);

        public SimpleUnaryFunction(Lambda lambda, SequenceType argumentType, SequenceType resultType)
            : base((context, arguments) => lambda(arguments[0]), new SpecificFunctionType(new[] { argumentType }, resultType))
        {
        }
    }
}
