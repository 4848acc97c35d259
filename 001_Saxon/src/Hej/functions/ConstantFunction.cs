namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.query;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>A function of arity zero that returns a constant value; it may carry annotations.</summary>
    public class ConstantFunction : AbstractFunction
    {
        private readonly GroundedValue value;
        private readonly SequenceType resultType;
        /// <summary>
        /// This field is not readonly so that withAnnotationList can set it in an object
        /// initializer.
        /// </summary>
        private AnnotationList annotations = AnnotationList.EMPTY;

        public ConstantFunction(GroundedValue value, SequenceType resultType)
        {
            this.value = value;
            this.resultType = resultType;
        }

        /// <summary>The same function with the given annotations.</summary>
        public ConstantFunction withAnnotationList(AnnotationList list) => new ConstantFunction(value, resultType) { annotations = list };

        public override AnnotationList getAnnotations() => annotations;

        /// <summary>
        /// The arguments are ignored; every call returns the same grounded value.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments) => value;

        public override FunctionItemType getFunctionItemType() => new SpecificFunctionType(new SequenceType[0], resultType);

        /// <summary>
        /// A null name marks the function as anonymous.
        /// </summary>
        public override StructuredQName getFunctionName() => null;

        public override int getArity() => 0;

        public override string getDescription() => "constant function";
    }
}
