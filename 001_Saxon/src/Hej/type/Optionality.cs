namespace Saxon.Hej.type
{
    /// <summary>
    /// Whether something must, may, or must not be present: an attribute use, a timezone in a value,
    /// or the context item (absent, or possibly in scope).
    /// </summary>
    public enum Optionality
    {
        OPTIONAL, REQUIRED, PROHIBITED, ABSENT, IN_SCOPE
    }
}
