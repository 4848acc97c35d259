namespace Saxon.Hej.functions
{
    using Saxon.Hej.om;
    using Saxon.Hej.query;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>An anonymous function item of no arguments that returns a fixed value; it may carry annotations.</summary>
    public class ConstantFunction : CallableFunction
    {
        private AnnotationList annotations = AnnotationList.EMPTY;

        public ConstantFunction(GroundedValue value, SequenceType resultType)
            : base((context, args) => value, new SpecificFunctionType(new SequenceType[0], resultType))
        {
        }

        /// <summary>Sets the annotations, returning this function.</summary>
        public ConstantFunction withAnnotationList(AnnotationList annotations)
        {
            this.annotations = annotations;
            return this;
        }

        public override AnnotationList getAnnotations() => annotations;
    }
}
