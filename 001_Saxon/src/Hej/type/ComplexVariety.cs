namespace Saxon.Hej.type
{
    /// <summary>The variety of a complex type's content: empty, simple, element-only or mixed.</summary>
    public enum ComplexVariety
    {
        EMPTY, SIMPLE, ELEMENT_ONLY, MIXED
    }
}
