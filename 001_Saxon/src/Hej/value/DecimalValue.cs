namespace Saxon.Hej.value
{
    /// <summary>The base of xs:decimal values, both those held as BigDecimal and the integers.</summary>
    public abstract class DecimalValue : NumericValue
    {
    }
}
