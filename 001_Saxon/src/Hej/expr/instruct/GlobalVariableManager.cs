namespace Saxon.Hej.expr.instruct
{
    /// <summary>The holder of the global variables of a package or query, to which the optimizer may add variables it extracts from expressions.</summary>
    public interface GlobalVariableManager
    {
        /// <summary>Add a global variable made by the optimizer.</summary>
        void addGlobalVariable(GlobalVariable variable);

        /// <summary>A global variable added earlier whose value is the value of the expression, or null.</summary>
        GlobalVariable getEquivalentVariable(Expression select);
    }
}
