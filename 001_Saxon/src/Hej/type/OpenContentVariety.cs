namespace Saxon.Hej.type
{
    /// <summary>The open-content mode of a complex type (XSD 1.1): absent, none, interleave or suffix.</summary>
    public enum OpenContentVariety
    {
        ABSENT, NONE, INTERLEAVE, SUFFIX
    }
}
