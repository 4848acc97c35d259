namespace Saxon.Hej.trans
{
    /// <summary>How the visibility of a component was arrived at.</summary>
    public enum VisibilityProvenance
    {
        DEFAULTED, EXPLICIT, EXPOSED, ACCEPTED, DERIVED
    }
}
