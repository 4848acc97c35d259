namespace Saxon.Hej.expr
{
    /// <summary>Marks a construct that creates a new dynamic context, such as a dynamic function call.</summary>
    public interface ContextOriginator
    {
    }
}
