using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejavax.xml.transform;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Root class for a SchemaComponent (except Notation and Wildcard, which are currently
    /// left as they are in HE)
    /// </summary>
    public abstract class SchemaStructure : UserSchemaComponent, SchemaComponent, SourceLocator, Location
    {

        private string systemId;
        private int lineNumber;
        private string generatedId;
        private string schemaDocumentURI;
        /// <summary>
        /// Left null until it is set explicitly. Validation status, by contrast, starts as
        /// UNVALIDATED.
        /// </summary>
        private SchemaValidationStatus fixupStatus;
        private SchemaValidationStatus validationStatus = SchemaValidationStatus.UNVALIDATED;
        private EnterpriseConfiguration config;
        private int redefinitionLevel;       // 0 means the latest version of the component, negative numbers indicate earlier versions

        /**
        * Get the system identifier (URI) of the module where this construct appears
        * @see org.xml.sax.Locator#getSystemId
        */
        public string getSystemId() 
        {
            return systemId;
        }

        /**
        * Get the public identifier of the module where this construct appears
        * @return always null
        */
        public string getPublicId() 
        {
            return null;
        }

        /**
        * Get the line number of the construct
        * @see org.xml.sax.Locator#getLineNumber
        */
        public int getLineNumber() 
        {
            return lineNumber;
        }

        /**
        * Get the column number of the construct. The default implementation returns -1,
        * indicating "unknown"
        * @see org.xml.sax.Locator#getColumnNumber
        */
        public int getColumnNumber() 
        {
            return -1;
        }

        /**
         * Get a Location object providing information about the module, line number, and column
         * number of the construct. This must not only capture the information in a reusable form
         * (that is, an object that won't be affected by subsequent parsing activity): it must also
         * for the benefit of XSLT, ensure that if the source document is available via doc()
         * subsequently in the transformation, the Location object will link to the instance of
         * that document that was parsed.
         *
         * @return an independent copy of the Location information
         */
        public Location saveLocation() 
        {
            // Returns this object rather than a copy, so later calls to setLocator or
            // setLineNumber change any location already saved.
            return this;
        }

        /**
        * Process information about the source code location of the element that
        * corresponds to this object in the stylesheet.
        *
        * @param locator the Locator object (when set r null)
        */
        public void setLocator(SourceLocator locator) {
            // A null locator leaves the existing location fields unchanged. A node locator also
            // records its path as the generated id, which hasSameLocation uses when no line number
            // is known.
            if (locator != null) {
                systemId = locator.getSystemId();
                lineNumber = locator.getLineNumber();
                if (locator is NodeInfo) {
                    generatedId = Navigator.getPath((NodeInfo)locator);
                }
            }
        }

        public void setSystemId(string systemId) {
            this.systemId = systemId;
        }


        public void setLineNumber(int lineNumber) {
            this.lineNumber = lineNumber;
        }



        /**
         * Set the URI of the schema document where this component is defined.
         * Note that this is not always the URI of the schema document in which the component appears.
         * @param uri the URI of the schema document where this component is defined
         */

        public void setSchemaDocumentURI(string uri) {
            schemaDocumentURI = uri;
        }

        /**
         * Get the URI of the schema document where this component is defined.
         * Note that this is not always the URI of the schema document in which the component appears.
         * Elements such as xs:override, xs:include, and xs:redefine can copy a component from one schema
         * document to another.
         *
         * @return the URI of the schema document where this component is defined
         */

        public  string getSchemaDocumentURI() {
            return schemaDocumentURI;
        }

        public virtual void setGeneratedId(string generatedId) {
            this.generatedId = generatedId;
        }

        public string getGeneratedId() {
            return generatedId;
        }

        /**
         * Test whether this schema component still needs to be validated
         * @return true if the component has not yet been validated
         */

        public bool isValidationNeeded()
        {
            return validationStatus == SchemaValidationStatus.UNVALIDATED;
        }

        /**
         * Validate a schema component. This method handles the case where validation
         * is not needed: either because the component has already been validated, or
         * because it is built-in. If they are found to be invalid, an exception is thrown.
         * @param compiler the schema processor
         * @return true if this component is valid
         */

        public virtual bool validate(SchemaCompiler compiler)
        {
            // The base implementation does no checking. Subclasses override it to report errors
            // through the compiler.
            return true;
        }

        /**
         * Get an XDM function item that can be used to inspect properties of this component.
         * If no such function is available, return null.
         *
         * @return if available, a function item that takes a string as input representing a
         * property name, and returns the corresponding property value. If the property name
         * is "class", the returned property value is a xs:string, the component kind (for example
         * "Element declaration"). If the property name is "implementation", the returned property
         * value is an external object (in this case, the DOM Element node representing the component).
         */

        public virtual Saxon.Hej.om.FunctionItem getComponentAsFunction() {
            return null;
        }

        /**
         * Get the validation status of a component (valid / invalid / untested)
         * @return the validation status
         */

        public virtual SchemaValidationStatus getValidationStatus()
        {
            return validationStatus;
        }

        /**
         * Set the validation status: valid/invalid/untested
         * @param status the validstion status of the component
         */

        public void setValidationStatus(SchemaValidationStatus status) {
            this.validationStatus = status;
        }

        /**
         * Get the fixup status of a component (valid / invalid / untested)
         * @return the fixup status
         */

        public SchemaValidationStatus getFixupStatus() {
            return fixupStatus;
        }

        /**
         * Set the fixup status: valid/invalid/untested.
         *
         * @param status the fixup status of the component
         */

        public void setFixupStatus(SchemaValidationStatus status) {
           this.fixupStatus = status;
        }



        /**
         * Set the configuration to which this component belongs
         *
         * @param config the configuration
         */

        public void setConfiguration(EnterpriseConfiguration config) {
            this.config = config;
        }

        /**
         * Get the configuration to which this component belongs
         *
         * @return config   the configuration
         */

        public EnterpriseConfiguration getConfiguration() {
            return config;
        }

        /**
         * Set the redefinition level of a component. When an entity is redefined, a copy is
         * taken of all affected components; the latest copy has level 0, the one before that
         * has level -1, and so on
         * @param level the required redefinition level
         */

        public void setRedefinitionLevel(int level) {
            redefinitionLevel = level;
        }

        /**
         * Get the redefinition level of a component. When an entity is redefined, a copy is
         * taken of all affected components; the latest copy has level 0, the one before that
         * has level -1, and so on
         * @return level the redefinition level
         */

        public int getRedefinitionLevel() {
            return redefinitionLevel;
        }

        /**
         * Search for cycles. Specifically, detect definitions (type definitions, group definitions)
         * within the schema that refer back to themselves directly or indirectly in a way that
         * causes infinite expansion of the schema model. This check is performed early in schema
         * construction, before resolving references. Specifically it detects cycles involving
         * model group definitions, attribute group definitions, and simple types derived from a
         * simple type that is a union. Any such cycles must be detected once the attempt to
         * resolve references is under way.
         *
         * @param references an arra list holding schema components currently being checked
         * @param compiler the SchemaCompiler handling the schema
         * @throws SchemaException if an illegal loop is detected
         */

        public virtual void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
        }

        /**
         * Resolve references to named schema components, and perform other actions that must
         * wait until the entire schema has been loaded
         * @param compiler the schema processor
         * @throws SchemaException if a reference cannot be resolved
         * @return true if fixup succeeded
         */

        public virtual bool fixup(SchemaCompiler compiler)
        {
            return true;
        }

        /**
         * Perform further checks once all references have been resolved. While this effects only validation,
         * it is done at this point (before doing validation proper) because adding references to substitution
         * groups is best done before validation, thereby avoiding potential problems with ambiguity checking.
         *
         * @param compiler the SchemaCompiler responsible for building the Schema
         */

        public virtual void elaborate(SchemaCompiler compiler) {

        }

        /**
         * Make a Function that takes the name of a property as input and returns the value of that
         * property as output, representing an XPath expression
         * @param conditionText the text of the conditional XPath expression
         * @param nsResolver the namespace resolver used to maintain the namespace context
         * @param baseURI the base URI used to resolve any relative rqferences
         * @return a function item representing the XPath expression; the function responds to the
         * input property names "namespace bindings", "default namespace", "base URI" and "expression".
         * For the input "namespace bindings", it returns a sequence of functions, one for each prefix
         * declared in the namespace context, each of which responds to the "prefix" and "namespace"
         * properties. For all unknown property names it returns the empty sequence.
         */

        protected internal static FunctionItem makeXPathExpressionPropertyRecord(
            string conditionText, NamespaceResolver nsResolver, string baseURI) {
            // Each call returns a fresh function that closes over the resolver. The prefix lookups
            // therefore happen when the function is called, not when it is built.
            return accessorFunction(new SimpleUnaryFunction.Lambda((Sequence arg) => {
                string k = arg.head().getStringValue();
                switch (k) {
                    case "namespace bindings":
                        IList<Item> members = new List<Item>();
                        IEnumerator<string> prefixes = nsResolver.iteratePrefixes();
                        while (prefixes.MoveNext()) {
                            string prefix = prefixes.Current;
                            // Each prefix accessor captures its own loop variable, so every one
                            // reports the prefix it was created for.
                            FunctionItem prefixAccessor = accessorFunction(new SimpleUnaryFunction.Lambda((Sequence innerArg) => {
                                string j = innerArg.head().getStringValue();
                                switch (j) {
                                    case "prefix":
                                        return new StringValue(prefix);
                                    case "namespace":
                                        // A prefix listed by iteratePrefixes is expected to
                                        // resolve. A null result here would throw when
                                        // toUnicodeString is called.
                                        return new AnyURIValue(nsResolver.getURIForPrefix(prefix, false).toUnicodeString());
                                    default:
                                        return EmptySequence.INSTANCE;
                                }
                            }));
                            members.Add(prefixAccessor);
                        }
                        return SequenceExtent.makeSequenceExtent(members);
                    case "default namespace":
                        return new AnyURIValue(nsResolver.getURIForPrefix("", true).toUnicodeString());
                    case "base URI":
                        return new AnyURIValue(baseURI);
                    case "expression":
                        return new StringValue(conditionText);
                    default:
                        return EmptySequence.INSTANCE;
                }
            }));
        }

        /// <summary>
        /// Systems must match first. When both line numbers are non-negative, line and column
        /// decide. Otherwise both generated ids must be present and equal.
        /// </summary>
        public bool hasSameLocation(SchemaStructure other) {
            if (!UserDefinedType.isSameURI(this.getSystemId(), other.getSystemId())) {
                return false;
            }
            else if (this.getLineNumber() >= 0 && other.getLineNumber() >= 0) {
                // getColumnNumber always returns -1 in this class, so unless it is overridden,
                // only the line number decides.
                return this.getLineNumber() == other.getLineNumber()
                        && this.getColumnNumber() == other.getColumnNumber();
            } else {
                return this.generatedId != null && other.generatedId != null
                        && this.generatedId.Equals(other.generatedId);
            }
        }

        /**
         * Make a function item that takes a single string (a property name) and returns any sequence
         * @param lambda the implementation of the function
         * @return the function item
         */

        public static SimpleUnaryFunction accessorFunction(SimpleUnaryFunction.Lambda lambda) {
            // The function takes exactly one string and may return any sequence.
            return new SimpleUnaryFunction(lambda, SequenceType.SINGLE_STRING, SequenceType.ANY_SEQUENCE);
        }

        protected SchemaStructure() { }
    }
}
