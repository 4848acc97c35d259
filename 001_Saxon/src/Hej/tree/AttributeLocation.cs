using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.tree
{
    /// <summary>
    /// The location of an attribute: the element and attribute names, together with the location
    /// of the element that holds the attribute.
    /// </summary>
    public class AttributeLocation : Location
    {
        private readonly StructuredQName elementName;
        private readonly StructuredQName attributeName;
        private readonly string systemId;
        private readonly string publicId;
        private readonly int lineNumber;
        private readonly int columnNumber;

        public AttributeLocation(StructuredQName elementName, StructuredQName attributeName, Location location)
        {
            this.elementName = elementName;
            this.attributeName = attributeName;
            systemId = location?.getSystemId();
            publicId = location?.getPublicId();
            lineNumber = location?.getLineNumber() ?? -1;
            columnNumber = location?.getColumnNumber() ?? -1;
        }

        /// <summary>The location of the named attribute of an element node.</summary>
        public AttributeLocation(NodeInfo element, StructuredQName attributeName)
            : this(new StructuredQName(element.getPrefix(), element.getNamespaceUri(), element.getLocalPart()), attributeName, element)
        {
        }

        /// <summary>The name of the containing element, or null if not known.</summary>
        public StructuredQName getElementName()
        {
            return elementName;
        }

        public StructuredQName getAttributeName()
        {
            return attributeName;
        }

        public string getSystemId()
        {
            return systemId;
        }

        public string getPublicId()
        {
            return publicId;
        }

        public int getLineNumber()
        {
            return lineNumber;
        }

        public int getColumnNumber()
        {
            return columnNumber;
        }

        public Location saveLocation()
        {
            return this;
        }
    }
}
