namespace Saxon.Hej.lib
{
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The description of an integrated extension function: its name, signature, and a factory for the
    /// objects that implement its calls.
    /// </summary>
    public abstract class ExtensionFunctionDefinition
    {
        public abstract StructuredQName getFunctionQName();

        /// <summary>The declared types of the arguments, for the highest arity.</summary>
        public abstract SequenceType[] getArgumentTypes();

        /// <summary>The result type of a call whose arguments have the given static types.</summary>
        public abstract SequenceType getResultType(SequenceType[] suppliedArgumentTypes);

        public abstract ExtensionFunctionCall makeCallExpression();

        /// <summary>The function at this arity as a function item, whose calls go to a new call object.</summary>
        public FunctionItem asFunction(int arity)
        {
            SequenceType[] argTypes = new SequenceType[arity];
            System.Array.Copy(getArgumentTypes(), argTypes, arity);
            ExtensionFunctionCall call = makeCallExpression();
            call.setDefinition(this);
            return new CallableFunction((context, args) => call.call(context, args),
                    new SpecificFunctionType(argTypes, getResultType(argTypes)))
                .withDescription(getFunctionQName().getDisplayName() + "#" + arity);
        }
    }
}
