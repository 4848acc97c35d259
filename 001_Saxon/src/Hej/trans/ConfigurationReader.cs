namespace Saxon.Hej.trans
{
    using System.Linq;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.tiny;
    using Saxon.Hej.type;

    /// <summary>
    /// Reads a configuration file (a configuration element in the namespace http://saxon.sf.net/ns/configuration)
    /// into a Configuration: each attribute of its global element sets the feature of that name, and each
    /// xslt/extensionElement goes to readExtensionElement. Other sections are not read.
    /// </summary>
    public class ConfigurationReader
    {
        public const string NAMESPACE = "http://saxon.sf.net/ns/configuration";
        private const string FEATURE_PREFIX = "http://saxon.sf.net/feature/";

        /// <summary>Apply the file's settings to config; XPathException if the file is not a configuration or a setting is wrong.</summary>
        public void readConfiguration(Source source, Configuration config)
        {
            TinyBuilder builder = new TinyBuilder(config.makePipelineConfiguration());
            Sender.send(source, builder, config.getParseOptions());
            NodeInfo root = builder.getCurrentRoot().children().LastOrDefault(child => child.getNodeKind() == Type.ELEMENT);
            if (root == null || root.getLocalPart() != "configuration" || root.getURI() != NAMESPACE)
            {
                throw new XPathException("The outermost element of a configuration file must be configuration in namespace " + NAMESPACE);
            }
            foreach (NodeInfo section in root.children())
            {
                if (section.getNodeKind() != Type.ELEMENT || section.getURI() != NAMESPACE)
                {
                    continue;
                }
                if (section.getLocalPart() == "global")
                {
                    foreach (AttributeInfo att in section.attributes())
                    {
                        try
                        {
                            config.setConfigurationProperty(FEATURE_PREFIX + att.getNodeName().getLocalPart(), att.getValue());
                        }
                        catch (Ejava.lang.IllegalArgumentException e)
                        {
                            throw new XPathException("In configuration file, global/@" + att.getNodeName().getLocalPart() + ": " + e.Message);
                        }
                    }
                }
                else if (section.getLocalPart() == "xslt")
                {
                    foreach (NodeInfo ext in section.children())
                    {
                        if (ext.getNodeKind() == Type.ELEMENT && ext.getLocalPart() == "extensionElement")
                        {
                            readExtensionElement(ext.attributes());
                        }
                    }
                }
            }
        }

        /// <summary>Handle an xslt/extensionElement: extension instructions cannot be declared in a configuration file of this release.</summary>
        protected internal virtual void readExtensionElement(AttributeMap atts)
        {
            throw new XPathException("xslt/extensionElement (declaring extension instructions) is not supported in a configuration file");
        }
    }
}
