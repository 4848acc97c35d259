namespace Saxon.Hej.functions
{
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>An anonymous function item of no arguments whose result is computed by a delegate on the first call, and kept.</summary>
    public class SimpleLazyFunction : CallableFunction
    {
        public delegate Sequence Lambda();

        public SimpleLazyFunction(Lambda lambda, SequenceType resultType)
            : this(new System.Lazy<GroundedValue>(() => lambda().materialize()), resultType)
        {
        }

        private SimpleLazyFunction(System.Lazy<GroundedValue> value, SequenceType resultType)
            : base((context, args) => value.Value, new SpecificFunctionType(new SequenceType[0], resultType))
        {
        }
    }
}
