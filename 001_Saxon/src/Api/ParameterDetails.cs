namespace Saxon.Api
{
    /// <summary>The declared type of a stylesheet parameter, and whether a value must be supplied for it.</summary>
    public class ParameterDetails
    {
        public ParameterDetails(XdmSequenceType declaredType, bool isRequired)
        {
            DeclaredType = declaredType;
            IsRequired = isRequired;
        }

        public XdmSequenceType DeclaredType { get; }

        public bool IsRequired { get; }
    }
}
