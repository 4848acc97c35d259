namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>The values supplied for the parameters a schema declares (xs:param in XSD 1.1), by parameter name.</summary>
    public class ValidationParams : Dictionary<StructuredQName, Sequence>
    {
    }
}
