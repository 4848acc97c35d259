namespace Saxon.Hej.trans.rules
{
    /// <summary>The actions a built-in rule set takes for a document or element node (as a streaming processor needs to know them).</summary>
    public enum BuiltInRules
    {
        DEEP_COPY, DEEP_SKIP, FAIL, SHALLOW_COPY, APPLY_TEMPLATES_TO_ATTRIBUTES, APPLY_TEMPLATES_TO_CHILDREN
    }
}
