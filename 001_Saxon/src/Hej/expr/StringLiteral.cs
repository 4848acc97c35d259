namespace Saxon.Hej.expr
{
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>A literal whose value is a single string.</summary>
    public class StringLiteral : Literal
    {
        public StringLiteral(StringValue value) : base(value)
        {
        }

        public StringLiteral(string value) : this(new StringValue(value))
        {
        }

        public StringLiteral(UnicodeString value) : this(new StringValue(value))
        {
        }

        /// <summary>
        /// The cast cannot fail, because every constructor passes a StringValue to the base.
        /// </summary>
        public StringValue getGroundedStringValue() => (StringValue)getGroundedValue();

        public UnicodeString getUnicodeString() => getGroundedStringValue().getUnicodeStringValue();

        public string stringify() => getUnicodeString().ToString();

        public override Expression copy(RebindingMap rebindings)
        {
            // A literal refers to no variables, so the rebindings are not used and the copy holds
            // the same grounded value.
            StringLiteral s2 = new StringLiteral(getGroundedStringValue());
            ExpressionTool.copyLocationInfo(this, s2);
            return s2;
        }
    }
}
