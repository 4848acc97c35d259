namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.sxpath;

    /// <summary>The values supplied for the parameters a schema declares (xs:param in XSD 1.1), by parameter name.</summary>
    public class ValidationParams : Dictionary<StructuredQName, Sequence>
    {
        /// <summary>Bind the declared parameters of an XPath expression in the dynamic context to the supplied values;
        /// a parameter with no supplied value keeps its default.</summary>
        public static void setValidationParams(IDictionary<StructuredQName, XPathVariable> declaredParams, ValidationParams supplied, XPathDynamicContext context)
        {
            if (declaredParams == null || supplied == null)
            {
                return;
            }
            foreach (KeyValuePair<StructuredQName, XPathVariable> param in declaredParams)
            {
                if (supplied.TryGetValue(param.Key, out Sequence value))
                {
                    context.setVariable(param.Value, value);
                }
            }
        }
    }
}
