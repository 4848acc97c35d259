namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>system-property($name): the value of a property of the processor in the XSLT namespace, or "" for any other name.</summary>
    public class SystemProperty : SystemFunction
    {
        /// <summary>The xsl: properties this processor gives values to.</summary>
        public static readonly string[] PROPERTY_NAMES =
        {
            "version", "xpath-version", "xsd-version", "is-schema-aware", "supports-serialization", "supports-backwards-compatibility",
            "supports-namespace-axis", "supports-streaming", "supports-dynamic-evaluation", "supports-higher-order-functions",
            "product-name", "product-version"
        };

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string name = arguments[0].head().getStringValue();
            StructuredQName qName = qNameArg(name, false, "system property", "XTDE1390", context);
            return new StringValue(qName.hasURI(NamespaceUri.XSLT) ? getProperty(qName.getLocalPart(), context.getConfiguration()) : "");
        }

        /// <summary>The value of the xsl: property with this local name, "" if there is none.</summary>
        public static string getProperty(string local, Configuration config) => local switch
        {
            "version" => "3.0",
            "xpath-version" => "3.1",
            "xsd-version" => config.getXsdVersion() == Configuration.XSD11 ? "1.1" : "1.0",
            "is-schema-aware" or "supports-streaming" => "no",
            "supports-serialization" or "supports-backwards-compatibility" or "supports-namespace-axis"
                or "supports-higher-order-functions" or "supports-dynamic-evaluation" => "yes",
            "product-name" => Version.getProductName(),
            "product-version" => Version.getProductVersion(),
            _ => ""
        };
    }
}
