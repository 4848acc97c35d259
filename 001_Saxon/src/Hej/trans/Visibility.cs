namespace Saxon.Hej.trans
{
    /// <summary>The visibility of a component in a package (XSLT 3.0 section 3.5.3.1).</summary>
    public enum Visibility
    {
        PUBLIC, PRIVATE, FINAL, ABSTRACT, HIDDEN, UNDEFINED
    }
}
