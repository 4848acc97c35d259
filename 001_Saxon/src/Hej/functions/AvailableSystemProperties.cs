namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>available-system-properties(): the names of the properties system-property() gives values to.</summary>
    public class AvailableSystemProperties : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            List<Item> names = new List<Item>();
            foreach (string p in SystemProperty.PROPERTY_NAMES)
            {
                // Each name becomes a QName in the XSLT namespace with the prefix xsl.
                names.Add(new QNameValue("xsl", NamespaceUri.XSLT, p));
            }
            return SequenceExtent.makeSequenceExtent(names);
        }
    }
}
