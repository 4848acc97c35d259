namespace Saxon.Hej.s9api
{
    using Saxon.Hej.lib;

    /// <summary>The kinds of schema validation that may be requested, each with its code in <see cref="Validation"/>.</summary>
    public enum ValidationMode
    {
        STRICT = Validation.STRICT,
        LAX = Validation.LAX,
        PRESERVE = Validation.PRESERVE,
        STRIP = Validation.STRIP,
        DEFAULT = Validation.DEFAULT
    }
}
