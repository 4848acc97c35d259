namespace Saxon.Hej.type
{
    using Saxon.Hej.value;

    /// <summary>The type of a function item: argument types (null when any arity is allowed) and a result type.</summary>
    public interface FunctionItemType : ItemType
    {
        SequenceType[] getArgumentTypes();

        SequenceType getResultType();
    }
}
