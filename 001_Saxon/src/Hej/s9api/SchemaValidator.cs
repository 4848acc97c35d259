namespace Saxon.Hej.s9api
{
    using System.Collections.Generic;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.lib;
    using Saxon.Hej.type;
    using QName = Saxon.Api.QName;
    using XdmValue = Saxon.Api.XdmValue;

    /// <summary>
    /// Validates instance documents against a schema: either a source supplied to validate, or the
    /// events written to it as a destination. The validated document goes to the destination set.
    /// </summary>
    public abstract class SchemaValidator : AbstractDestination
    {
        internal abstract XsdSchema getSchema();

        /// <summary>Lax validation: elements with no declaration are not reported.</summary>
        public abstract void setLax(bool lax);

        public abstract bool isLax();

        /// <summary>Write a report of the invalidities found, as XML, to the destination.</summary>
        public abstract void setValidityReporting(Destination destination);

        public abstract InvalidityHandler getInvalidityHandler();

        public abstract void setInvalidityHandler(InvalidityHandler handler);

        public abstract void setCollectStatistics(bool collect);

        public abstract bool isCollectStatistics();

        public abstract void reportValidationStatistics(Destination destination);

        public abstract void setUseXsiSchemaLocation(bool recognize);

        public abstract bool isUseXsiSchemaLocation();

        public abstract void setDestination(Destination destination);

        public abstract Destination getDestination();

        /// <summary>Require the document element to have this name.</summary>
        public abstract void setDocumentElementName(QName name);

        public abstract QName getDocumentElementName();

        /// <summary>Require the document element to be valid against the type of this name.</summary>
        public abstract void setDocumentElementTypeName(QName name);

        public abstract QName getDocumentElementTypeName();

        protected internal abstract SchemaType getDocumentElementType();

        /// <summary>Add attributes with default values to the validated document.</summary>
        public abstract void setExpandAttributeDefaults(bool expand);

        public abstract bool isExpandAttributeDefaults();

        /// <summary>Set a value for a schema parameter (saxon:param).</summary>
        public abstract void setParameter(QName name, XdmValue value);

        public abstract XdmValue getParameter(QName name);

        public abstract ValidationParams getValidationParameters();

        /// <summary>Validate the documents, possibly in parallel.</summary>
        public abstract void validateMultiple(IEnumerable<Source> sources);

        public abstract void validate(Source source);
    }
}
