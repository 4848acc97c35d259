namespace Saxon.Hej.type
{
    /// <summary>How far a schema component has got through validation (fix-up, then checking).</summary>
    public enum SchemaValidationStatus
    {
        UNVALIDATED, FIXED_UP, VALIDATING, VALIDATED, INVALID, INCOMPLETE, VALID, UNKNOWN
    }
}
