namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// A description of why a value or node is invalid. It is returned, rather than thrown, by
    /// conversions and validation methods, and turned into a ValidationException when it must be
    /// thrown.
    /// </summary>
    public class ValidationFailure : Invalidity, ConversionResult
    {
        private string message;
        private StructuredQName errorCode;
        private string systemId;
        private string publicId;
        private int lineNumber = -1;
        private int columnNumber = -1;
        private int schemaPart = -1;
        private string constraintName;
        private string clause;
        private SchemaType schemaType;
        private NodeInfo invalidNode;
        private AbsolutePath path;
        private AbsolutePath contextPath;
        private List<NodeInfo> offendingNodes;
        private bool reported;

        public ValidationFailure(string message)
        {
            this.message = message;
            setErrorCode("FORG0001");
        }

        public string getMessage() => message;

        public void setMessage(string message)
        {
            this.message = message;
        }

        /// <summary>Set the error code: a local name in the standard error namespace.</summary>
        public void setErrorCode(string code)
        {
            errorCode = code == null ? null : new StructuredQName("err", XPathException.ERR, code);
        }

        public void setErrorCodeQName(StructuredQName code)
        {
            errorCode = code;
        }

        public string getErrorCode() => errorCode?.getLocalPart();

        public StructuredQName getErrorCodeQName() => errorCode;

        /// <summary>Cite the rule that was broken: a part of the XML Schema spec, a constraint name and clause.</summary>
        public void setConstraintReference(int schemaPart, string constraintName, string clause)
        {
            this.schemaPart = schemaPart;
            this.constraintName = constraintName;
            this.clause = clause;
        }

        public int getSchemaPart() => schemaPart;

        public string getConstraintName() => constraintName;

        public string getConstraintClauseNumber() => clause;

        public string getConstraintReference()
        {
            return constraintName == null ? null : clause == null ? constraintName : constraintName + "." + clause;
        }

        public void setSchemaType(SchemaType type)
        {
            schemaType = type;
        }

        /// <summary>Set the path to the invalid node (or attribute).</summary>
        public void setPath(AbsolutePath path)
        {
            this.path = path;
        }

        public AbsolutePath getPath() => path;

        /// <summary>Set the path to the context node of the validation, where there is one.</summary>
        public void setContextPath(AbsolutePath contextPath)
        {
            this.contextPath = contextPath;
        }

        public AbsolutePath getContextPath() => contextPath;

        public void setInvalidNode(NodeInfo node)
        {
            invalidNode = node;
        }

        /// <summary>The invalid node, where it is known.</summary>
        public NodeInfo getInvalidNode() => invalidNode;

        public void addOffendingNode(NodeInfo node)
        {
            (offendingNodes ??= new List<NodeInfo>()).Add(node);
        }

        public void setLocator(Location locator)
        {
            setSourceLocator(locator);
        }

        public void setSourceLocator(Location locator)
        {
            if (locator != null)
            {
                systemId = locator.getSystemId();
                publicId = locator.getPublicId();
                lineNumber = locator.getLineNumber();
                columnNumber = locator.getColumnNumber();
            }
        }

        public string getSystemId() => systemId;

        public string getPublicId() => publicId;

        public int getLineNumber() => lineNumber;

        public int getColumnNumber() => columnNumber;

        public Location saveLocation() => this;

        public bool hasBeenReported() => reported;

        public void setHasBeenReported(bool reported)
        {
            this.reported = reported;
        }

        public ValidationException makeException()
        {
            return new ValidationException(this);
        }

        /// <summary>A failed conversion has no atomic value: asking for one throws the failure.</summary>
        public AtomicValue asAtomic()
        {
            throw makeException();
        }

        public override string ToString() => "ValidationFailure: " + message;
    }
}
