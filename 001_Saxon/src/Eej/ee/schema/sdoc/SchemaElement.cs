using System;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using GNodeImpl = Saxon.Hej.om.GNode;
using StringBuilder = Saxon.Ejava.lang.StringBuilder;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Common base class for the elements of a schema document.
    /// </summary>
    public abstract class SchemaElement : ElementImpl
    {
        /// <summary>
        /// Name parsing option: an unprefixed name is resolved using the default namespace, and the
        /// namespace must be the target namespace or an imported one
        /// </summary>
        public const int USE_DEFAULT_NS = 0;
        /// <summary>
        /// Name parsing option: the name is in the target namespace
        /// </summary>
        public const int REQUIRE_TARGET_NS = 1;
        /// <summary>
        /// Name parsing option: the name must be in no namespace
        /// </summary>
        public const int REQUIRE_NULL_NS = 2;
        /// <summary>
        /// Name parsing option: as USE_DEFAULT_NS, but without checking that the namespace is imported
        /// </summary>
        public const int USE_DEFAULT_NS_WITHOUT_IMPORT = 3;

        /// <summary>
        /// namespace category "##any" used for attributes namespace, ... = "##any"
        /// </summary>
        protected internal const string NAMESPACE_ANY = "##any";
        /// <summary>
        /// namespace category "##local" used for attributes namespace, ... = "##local"
        /// </summary>
        protected internal const string NAMESPACE_LOCAL = "##local";
        /// <summary>
        /// namespace category "##other" used for attributes namespace, ... = "##other"
        /// </summary>
        protected internal const string NAMESPACE_OTHER = "##other";
        /// <summary>
        /// namespace category "##targetNamespace" used for attributes namespace, ... = "##targetNamespace"
        /// </summary>
        protected internal const string NAMESPACE_TARGET = "##targetNamespace";

        private SchemaNodeFactory factory;

        protected internal abstract void prepareAttributes();

        public SchemaElement()
        {

        }

        /**
         * Ask if this element is top-level
         *
         * @return true if the direct parent of this element is the xs:schema element
         */

        protected internal bool isTopLevel()
        {
            NodeInfo parent = (NodeImpl)getParent();
            // xs:redefine and xs:override children count as top-level too, since they hold global
            // components.
            return parent is XSDSchemaElement || parent is XSDRedefine || parent is XSDOverride;
        }

        public void setSchemaNodeFactory(SchemaNodeFactory factory)
        {
            this.factory = factory;
        }

        public SchemaNodeFactory getSchemaNodeFactory()
        {
            return factory;
        }

        /// <summary>Schema documents are only built by a configuration that processes schemas.</summary>
        public override Saxon.Eej.config.EnterpriseConfiguration getConfiguration() => (Saxon.Eej.config.EnterpriseConfiguration)base.getConfiguration();

        /**
         * This method is called once all nodes have been attached to their parents,
         * to process their attributes. The purpose of doing this is to allow forward
         * references to names. This method checks all attributes are valid and all
         * mandatory attributes are present, and performs any fixups needed (e.g. filling
         * in default values of attributes). It also checks that as far as can be done
         * prior to inclusions being processed, references to named schema components resolve
         * (true references will be resolved after inclusion and overriding, and checked when
         * fixup() etc is called). It also registers named components in the schema.
         * @throws SchemaException if attributes are absent or invalid
         */

        public virtual void processAllAttributes()
        {
            prepareAttributes();
            // Attributes of the parent are prepared before those of its children, so a child can
            // depend on anything the parent set up.
            foreach (NodeInfo node in children(NodePredicateLambda.of(x => x is SchemaElement)))
            {
                ((SchemaElement)node).processAllAttributes();
            }
        }

        /**
         * Check that attributes on this element are all allowed
         *
         * @param atts    the attributes of this element
         * @param allowed list of names of allowed attributes
         */

        public void allowAttributes(AttributeMap atts, string[] allowed)
        {
            foreach (AttributeInfo att1 in atts)
            {
                NodeName att = att1.getNodeName();
                if (att.hasURI(NamespaceUri.NULL))
                {
                    // Binary search requires the allowed names to be sorted in ordinal order; an
                    // unsorted array can reject an allowed attribute.
                    if (Arrays.binarySearch(allowed, att.getLocalPart()) < 0)
                    {
                        error(
                            "Attribute " + Err.wrap(att.getLocalPart(), Err.ATTRIBUTE) +
                                " is not allowed on element " + Err.wrap(getDisplayName(), Err.ELEMENT));
                    }
                }
                else if (att.hasURI(NamespaceUri.SCHEMA))
                {
                    error("Attributes in the XML Schema namespace are not allowed");
                }
                else
                {
                    // attributes from other namespaces are allowed (but need not be validated)
                }
            }
        }

        /**
         * Require that a particular attribute is present on this element
         *
         * @param atts    the attribute list of the element
         * @param required the local part of the name of the required attribute
         * @throws SchemaException if the required attribute is not present
         */

        public void requireAttribute(AttributeMap atts, string required)
        {
            if (atts.getValue(NamespaceUri.NULL, required) == null)
            {
                missingAttribute(required);
            }
        }

        /**
         * Check this element for the presence of any disallowed constructs. More comprehensive
         * checks are deferred until the <code>validate()</code> method is called. One check is
         * the absence of any character data appearing as a child of this element.
         * @param compiler
         */

        public virtual void validateSubtree(SchemaCompiler compiler)
        {
            // The order is fixed: stray text is checked first, then this element, then its
            // children, and postValidate runs only after the whole subtree is done.
            checkNoTextNodes();
            validate(compiler);
            validateChildren(compiler);
            postValidate(compiler);
        }

        private void checkNoTextNodes()
        {
            // Text is reported against the closest preceding schema-element sibling when one
            // exists, so the error location is near the stray text; before any such sibling, it is
            // reported against this element.
            SchemaElement container = this;
            foreach (NodeInfo child in children())
            {
                if (child is SchemaElement)
                {
                    container = (SchemaElement)child;
                }
                // Text nodes present here are taken as content, since the tree must already be
                // free of ignorable whitespace or every indent would be reported.
                if (child.getNodeKind() == Type.TEXT)
                {
                    container.error("Character data is not allowed as a child of " + Err.wrap(getDisplayName()));
                }
            }
        }

        /**
         * Validate the children of the element. This method can be overridden in a subclass
         * if special handling is needed.
         *
         * @param compiler
         */

        protected internal virtual void validateChildren(SchemaCompiler compiler)
        {
            foreach (NodeInfo child in children(NodePredicateLambda.of(x => x is SchemaElement)))
            {
                ((SchemaElement)child).validateSubtree(compiler);
            }
        }

        /**
         * Validate this element and add it to the schema. Overridden by concrete subclasses.
         * @throws SchemaException if invalid
         * @param compiler
         */

        public virtual void validate(SchemaCompiler compiler)
        {
        }

        /**
         * Perform post-validation checks specific to one Element class. This is called after
         * this element and its descendants have been validated.
         *
         * @param compiler
         */

        public virtual void postValidate(SchemaCompiler compiler)
        {
        }

        /**
         * Find the containing xs:schema element
         *
         * @return the containing xs:schema element
         */

        public XSDSchemaElement getXSDSchemaElement()
        {
            NodeInfo el = this;
            do
            {
                if (el is XSDSchemaElement)
                {
                    return (XSDSchemaElement)el;
                }
                el = (NodeInfo)el.getParent();
            } while (el != null);
            throw new SchemaException("Node does not have an xs:schema ancestor");
        }


        /**
         * Get the schema in which this element resides
         *
         * @return the XML schema to which this element belongs
         */

        public virtual SingleNamespaceSchema getSchema()
        {
            return getXSDSchemaElement().getSchema();
        }

        /**
         * Get the containing complex type
         *
         * @return the containing xs:complexType
         * @throws SchemaException if there is no containing xs:complexType
         */

        protected internal UserComplexType getContainingComplexType()
        {
            NodeInfo anc = (NodeImpl)getParent();
            while (true)
            {
                if (anc is XSDComplexType)
                {
                    return ((XSDComplexType)anc).getComplexType();
                }
                if (anc == null)
                {
                    throw new SchemaException("Found " + Err.wrap(getDisplayName(), Err.ELEMENT) + " with no xs:complexType ancestor");
                }
                anc = (NodeInfo)anc.getParent();
            }
        }

        protected internal SimpleTypeDefinition getContainingSimpleType()
        {
            NodeInfo anc = (NodeImpl)getParent();
            while (true)
            {
                if (anc is XSDSimpleType)
                {
                    return ((XSDSimpleType)anc).getSimpleTypeDefinition();
                }
                if (anc == null)
                {
                    throw new SchemaException("Found " + Err.wrap(getDisplayName()) + " with no xs:simpleType ancestor");
                }
                anc = (NodeInfo)anc.getParent();
            }
        }

        /**
         * Make a namespace context for the namespace bindings of this element (to be used in XPath static context)
         *
         * @return the namespace context for an XPath static context
         */

        protected internal NamespaceResolver makeNamespaceContext()
        {
            return getAllNamespaces();
        }

        /**
         * Check whether a type (such as xs:dateTimeStamp) that's not actually present in Schema 1.0
         * is being used in a context where support for this type requires that it be enabled.
         *
         * @param fp   the fingerprint of the type being used
         * @param name the type name, for reporting
         * @param role the role in which the type is being used, for reporting
         */

        public void checkPermittedType(int fp, string name, string role)
        {
            switch (fp)
            {
                case StandardNames.XS_DAY_TIME_DURATION:
                case StandardNames.XS_YEAR_MONTH_DURATION:
                    // The duration subtypes produce only a warning under XSD 1.0, while
                    // xs:dateTimeStamp and xs:anyAtomicType are errors there.
                    if (getConfiguration().getXsdVersion() == Configuration.XSD10)
                    {
                        warning("Type " + name + " is recognized by Saxon but is not interoperable");
                    }
                    break;

                case StandardNames.XS_DATE_TIME_STAMP:
                    if (getConfiguration().getXsdVersion() == Configuration.XSD10)
                    {
                        error("Type xs:dateTimeStamp requires XSD 1.1 support to be enabled");
                    }
                    break;

                case StandardNames.XS_UNTYPED_ATOMIC:
                case StandardNames.XS_UNTYPED:
                    error("Type " + name + " cannot be used as " + role);
                    break;

                case StandardNames.XS_ANY_ATOMIC_TYPE:
                    if (getConfiguration().getXsdVersion() == Configuration.XSD10)
                    {
                        error("Type xs:anyAtomicType requires XSD 1.1 support to be enabled");
                    }
                    break;

                case StandardNames.XS_NOTATION:

                    // xs:NOTATION is allowed only as the base of an xs:restriction, where an
                    // enumeration facet can be given.
                    if (!"restriction".Equals(getLocalPart()))
                    {
                        error("Type xs:NOTATION cannot be used directly as " + role +
                              " (enumeration facet required)");
                    }
                    break;

                default:
                    break;
            }
        }

        /**
         * Parse a "boolean" attribute value for a given attribute. In the case of an invalid value, the method will either
         * fail with an exception, or will return some default value.
         *
         * @param name  the name of the attribute
         * @param value the value of the attribute
         * @return the parsed boolean value of the attribute
         * @throws SchemaException if the Schema construct is invalid.
         */

        public bool parseBooleanAttribute(string name, string value)
        {
            value = Whitespace.trim(value);
            if (value.Equals("true") || value.Equals("1"))
            {
                return true;
            }
            if (value.Equals("false") || value.Equals("0"))
            {
                return false;
            }
            // After an error is reported, false is returned so processing can continue if the
            // reporter does not stop it.
            invalidAttributeValue(name, value, "Must be true(1) or false(0)");
            return false;
        }

        protected internal void error(string err)
        {
            // The error count is raised before reporting, even when no reporter is set, so the
            // count shows failures that were never shown.
            var reporter = factory.getSchemaCompiler().getErrorReporter();
            try
            {
                getXSDSchemaElement().incrementErrorCount();
            }
            catch (SchemaException ex)
            {
                // no xs:schema element! cannot happen.
                throw new IllegalStateException("Schema document contains no xs:schema element. Problem occurred while reporting error: " + ex.Message);
            }

            if (reporter != null)
            {
                var err2 = new XmlProcessingIncident(err, "SXSQ0001", this);
                reporter.report(err2);
                // A reporter can ask to stop compiling by setting a termination message; this
                // turns that into a SchemaException that ends processing.
                var message = err2.getTerminationMessage();
                if (message != null) {
                    throw new SchemaException(message);
                }
            }
        }

        protected internal void error(SchemaException exception)
        {
            var reporter = factory.getSchemaCompiler().getErrorReporter();
            try
            {
                getXSDSchemaElement().incrementErrorCount();
            }
            catch (SchemaException)
            {
                // no xs:schema element! cannot happen.
                throw new IllegalStateException("Schema document contains no xs:schema element. Problem occurred while reporting error: " + exception.Message);
            }
            if (reporter != null)
            {
                var err2 = new XmlProcessingException(exception);
                reporter.report(err2);
                var message = err2.getTerminationMessage();
                if (message != null) {
                    throw new SchemaException(message);
                }
            }
            else
            {
                // With no reporter the exception is thrown as is, unlike error(string), where an
                // error without a reporter is only counted.
                throw exception;
            }
        }

        protected internal void warning(string err)
        {
            var err2 = new XmlProcessingIncident(err, "SXWN9018", this).asWarning();
            // Unlike error(), this assumes a reporter is always set and does not raise the error
            // count.
            getSchemaNodeFactory().getSchemaCompiler().getErrorReporter().report(err2);
            var message = err2.getTerminationMessage();
            if (message != null) {
                throw new SchemaException(message);
            }
        }

        /**
         * Parse a component name.
         *
         * @param name   the name being parsed
         * @param option parsing option: {@link #USE_DEFAULT_NS} indicates that the default namespace should
         *               be used for references (as for the requires-type attribute of xs:assert); {@link #REQUIRE_TARGET_NS}
         *               indicates that this is a name in the targetNamespace (as for the name attribute of an xs:element
         *               or xs:complexType); {@code REQUIRE_NULL_NS} means the name must be in no namespace
         * @return the fingerprint corresponding to the given name, as an allocation in the name pool.
         * @throws SchemaException if the QName syntax is wrong, the prefix is not declared, or the implied
         *                         namespace URI is not imported into the schema
         */

        protected internal int getFingerprint(string name, int option)
        {
            StructuredQName qName = getComponentName(name, option);
            return getNamePool().allocateFingerprint(qName.getNamespaceUri(), qName.getLocalPart());
        }

        /**
         * Parse a component name. For example, attribute group or model group names are always
         * defined in the targetNamespace; element and attribute names sometimes defined in no namespace;
         * type names always resolved to the targetNamespace by default.
         *
         * @param name   the name being parsed
         * @param option parsing option: {@link #USE_DEFAULT_NS} indicates that the default namespace should
         *               be used for references (as for the requires-type attribute of xs:assert); {@link #REQUIRE_TARGET_NS}
         *               indicates that this is a name in the targetNamespace (as for the name attribute of an xs:element
         *               or xs:complexType); {@link #REQUIRE_NULL_NS} means the name must be in no namespace.
         *               {@link #USE_DEFAULT_NS_WITHOUT_IMPORT} resolves names as {@link #USE_DEFAULT_NS} does,
         *               but does not check that the namespace has been imported.
         * @return the StructuredQName corresponding to the given name, with the namespace prefix resolved to a
         * namespace URI.
         * @throws SchemaException if the QName syntax is wrong, the prefix is not declared, or the implied
         * namespace URI is not imported into the schema
         */

        protected internal StructuredQName getComponentName(string name, int option)
        {
            try
            {
                var schemaElement = getXSDSchemaElement();
                var parts = NameChecker.getQNameParts(Whitespace.trim(name));
                NamespaceUri uri = null;
                // An empty prefix means the name is unprefixed; the option chooses how it is
                // resolved.
                if (parts[0].Length == 0)
                {
                    if (option == USE_DEFAULT_NS || option == USE_DEFAULT_NS_WITHOUT_IMPORT)
                    {
                        uri = getURIForPrefix("", true);
                        // In a chameleon include an unprefixed reference with no default namespace
                        // is taken into the including schema's target namespace.
                        if (uri == NamespaceUri.NULL && schemaElement.isChameleon())
                        {
                            uri = schemaElement.getTargetNamespace();
                        }
                    }
                    else if (option == REQUIRE_TARGET_NS)
                    {
                        // A local targetNamespace attribute on this element overrides the schema's
                        // target namespace.
                        string u = getAttributeValue(NamespaceUri.NULL, "targetNamespace");
                        if (u == null)
                        {
                            uri = schemaElement.getTargetNamespace();
                        }
                        else
                        {
                            uri = NamespaceUri.of(u);
                        }
                    }
                    else if (option == REQUIRE_NULL_NS)
                    {
                        uri = NamespaceUri.NULL;
                    }
                }
                else
                {
                    // Names being declared may not have a prefix; only references may.
                    if (option == REQUIRE_TARGET_NS || option == REQUIRE_NULL_NS)
                    {
                        throw new SchemaException("No namespace prefix is allowed in this name " + Err.wrap(name));
                    }
                    uri = getURIForPrefix(parts[0], true);
                }
                if (uri == null)
                {
                    throw new SchemaException("Undeclared namespace prefix in " + Err.wrap(name));
                }
                // References are allowed only to the target namespace, imported namespaces, and
                // the XML Schema and schema-instance namespaces, which are always available.
                if (option == USE_DEFAULT_NS &&
                    !schemaElement.getTargetNamespace().Equals(uri) &&
                    !schemaElement.isImportedNamespace(uri) &&
                    !uri.Equals(NamespaceUri.SCHEMA) &&
                    !uri.Equals(NamespaceUri.SCHEMA_INSTANCE))
                {
                    throw new SchemaException("Cannot reference schema components in " +
                                              (uri.isEmpty() ? "the null namespace" : "namespace " + uri) +
                                              " as it has not been imported");
                }
                return new StructuredQName(parts[0], uri, parts[1]);
            }
            catch (QNameException err)
            {
                throw new SchemaException(err.Message);
            }
        }

        protected internal void checkOnlyChildIsAnnotation()
        {
            bool found = false;
            foreach (NodeInfo child in children())
            {
                if (child.getFingerprint() == StandardNames.XS_ANNOTATION)
                {
                    if (found)
                    {
                        duplicateElement("annotation");
                    }
                    found = true;
                }
                else
                {
                    illegalElement(child);
                }
            }
        }

        protected internal void illegalElement(NodeInfo child)
        {
            // Text children are skipped here because checkNoTextNodes reports them.
            if (child.getNodeKind() != Type.TEXT)
            {
                if (child is XSDSchemaElement)
                {
                    error("Element " + Err.wrap(child.getDisplayName(), Err.ELEMENT) +
                        " is not allowed as a child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
                    return;
                }

                if (child is SchemaElement)
                {
                    ((SchemaElement)child).error("Element " + Err.wrap(child.getDisplayName(), Err.ELEMENT) +
                        " is not allowed as a child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
                    return;
                }

                error("Element " + Err.wrap(child.getDisplayName(), Err.ELEMENT) +
                      " is not allowed as a child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
            }
        }

        protected internal void duplicateElement(string name)
        {
            error("Only one " + Err.wrap(name, Err.ELEMENT) +
                " is allowed as a child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
        }

        protected internal void duplicate(string category, StructuredQName name)
        {
            error("The schema already contains " + indefiniteArticle(category, "a") + " " + category +
                  " named " + name.getEQName());
        }

        protected internal void mutuallyExclusive(string name1, string name2)
        {
            if (name1.Equals(name2))
            {
                duplicateElement(name1);
                return;
            }
            error("The " + Err.wrap(name1, Err.ELEMENT) + " and " + Err.wrap(name2, Err.ELEMENT) +
                  " elements must not both appear as children of the same " + Err.wrap(getDisplayName(), Err.ELEMENT));
        }

        protected internal void mutuallyExclusiveElementAndAttribute(string elem, string att)
        {
            error(indefiniteArticle(elem, "A") + " " + Err.wrap(elem, Err.ELEMENT) +
                  " element must not appear as a child of " + indefiniteArticle(getDisplayName(), "a") + " " +
                  Err.wrap(getDisplayName(), Err.ELEMENT) + " with " + indefiniteArticle(att, "a") + " " +
                  Err.wrap(att, Err.ATTRIBUTE) + " attribute");
        }

        protected internal void mutuallyExclusiveAttributes(string name1, string name2)
        {
            error("The " + Err.wrap(name1, Err.ATTRIBUTE) + " and " + Err.wrap(name2, Err.ATTRIBUTE) +
                  " attributes must not both appear on the same " + Err.wrap(getDisplayName(), Err.ELEMENT) +
                  " element");
        }

        protected internal void checkMutuallyExclusiveAttributes(string name1, string name2)
        {
            AttributeMap atts = attributes();
            if (atts.getValue(NamespaceUri.NULL, name1) != null && atts.getValue(NamespaceUri.NULL, name2) != null)
            {
                mutuallyExclusiveAttributes(name1, name2);
            }
        }

        protected internal void mustPrecede(string name1, string name2)
        {
            error("The " + Err.wrap(name1, Err.ELEMENT) + " must come before the " + Err.wrap(name2, Err.ELEMENT) +
                  " element");
        }

        protected internal void mustBeFirstElement(string name)
        {
            error(indefiniteArticle(name, "A") + " " + Err.wrap(name, Err.ELEMENT) +
                  " element is allowed only as the first child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
        }

        protected internal string indefiniteArticle(string word, string start)
        {
            string art = start;
            // This looks only at the first character, so an empty word throws; words starting with
            // "xs" or "xml" take "an" because they are read letter by letter.
            if ("aeiouAEIOU".IndexOf(word[0]) >= 0)
            {
                art += "n";
            }
            else if (word.StartsWith("xs") || word.StartsWith("xml"))
            {
                art += "n";
            }
            return art;
        }

        public void invalidAttributeValue(string name, string value, string message)
        {
            string s = "The value " + Err.wrap(value, Err.VALUE) + " is not valid for the " +
                       Err.wrap(name, Err.ATTRIBUTE) + " attribute of " + Err.wrap(getDisplayName(), Err.ELEMENT);
            if (message != null)
            {
                s = s + ". " + message;
            }
            error(s);
        }

        public void missingAttribute(string name)
        {
            string s = "The required attribute " + Err.wrap(name, Err.ATTRIBUTE) +
                       " is missing from the " + Err.wrap(getDisplayName(), Err.ELEMENT) + " element";
            error(s);
        }

        public void missingChildElement(string name)
        {
            string s = "The " + Err.wrap(getDisplayName(), Err.ELEMENT) + " element must have a child " +
                       Err.wrap(name, Err.ELEMENT) + " element";
            error(s);
        }

        public int parseFinalOrBlock(string attrName, string finalValue, int allowed)
        {
            // "#all" gives every bit in allowed, not every derivation type.
            if (Whitespace.trim(finalValue).Equals("#all"))
            {
                return allowed;
            }
            int bfin = TypeDerivationType.EMPTY;
            var tokens = new StringTokenizer(finalValue, " \t\n\r", false);
            while (tokens.hasMoreTokens())
            {
                string tok = tokens.nextToken();
                int d;
                switch (tok)
                {
                    case "union":
                        d = TypeDerivationType.UNION;
                        break;

                    case "list":
                        d = TypeDerivationType.LIST;
                        break;

                    case "restriction":
                        d = TypeDerivationType.RESTRICTION;
                        break;

                    case "extension":
                        d = TypeDerivationType.EXTENSION;
                        break;

                    case "substitution":
                        d = TypeDerivationType.SUBSTITUTION;
                        break;

                    default:
                        string s = "Invalid " + Err.wrap(attrName, Err.ATTRIBUTE) + " value " + Err.wrap(tok, Err.VALUE);
                        error(s);
                        return TypeDerivationType.EMPTY;
                }
                // A token outside the allowed mask, or an unknown token, stops parsing and returns
                // EMPTY, dropping tokens already accepted.
                if ((d & ~allowed) != 0)
                {
                    string s = "The " + Err.wrap(attrName, Err.ATTRIBUTE) + " value " + Err.wrap(tok, Err.VALUE) +
                               " is not allowed here";
                    error(s);
                    return TypeDerivationType.EMPTY;
                }
                bfin |= d;

            }
            return bfin;
        }

        /**
         * Process the XML Schema 1.1 "id" attribute whose presence makes a schema component referenceable
         * using XPointer.
         * @throws SchemaException in the event of an error
         */

        public void processId()
        {
            string idVal = attributes().getValue(NamespaceUri.NULL, "id");
            if (idVal != null)
            {
                SchemaException err = getSchemaNodeFactory().registerId(idVal, this);
                if (err != null)
                {
                    err.setLocation(this);
                    error(err);
                }
            }
        }

        /**
         * Allocate a code to be used for the name of an anonymous type defined at this point.
         * <p>If the schema is compiled again, the same type name should be allocated.</p>
         *
         * @return a NamePool code representing an anonymous name of this type
         */

        protected internal NodeName allocateAnonymousTypeCode()
        {
            var ancestorElements = Navigator.iteratePrecedingOrAncestorAxis(
                this, NodeKindType.ELEMENT);
            var moduleName = getSystemId();
            while (true)
            {
                int slash = moduleName.IndexOf('/');
                if (slash < 0)
                {
                    break;
                }
                if (slash == moduleName.Length - 1)
                {
                    moduleName = moduleName.Substring(0, slash);
                }
                else
                {
                    moduleName = moduleName.Substring(slash + 1);
                }
            }
            if (!NameChecker.isValidNmtoken(StringView.of(moduleName)))
            {
                // A segment that is not a valid NMTOKEN is replaced by a hash of itself, so the
                // generated local name stays a legal NCName.
                moduleName = "module" + moduleName.GetHashCode().ToString();
            }
            int count = 0;
            string name = "";
            while (true)
            {
                // The walk runs over preceding and ancestor elements in reverse document order
                // until it reaches a top-level element; count is how many elements were passed,
                // which makes the name depend on position within that top-level component.
                SchemaElement sourceElement = (SchemaElement)ancestorElements.next();
                count++;
                if (sourceElement != null)
                {
                    // Elements below the top level carry no component name, so the walk skips them
                    // but still counts them.
                    if (!sourceElement.isTopLevel())
                    {
                        continue;
                    }
                    name = sourceElement.attributes().getValue(NamespaceUri.NULL, "name");
                    if (name == null)
                    {
                        name = "";
                    }
                }
                // If the walk runs out without finding a top-level element, name stays empty and
                // count still includes the final null step.
                break;
            }
            int uniquifier = 0;
            var pool = getNamePool();
            // Example: the third element back from a top-level "order" at line 12 of "po.xsd"
            // gives "order_anonymous_type_3_at_line_12_of_po.xsd".
            string localName = name + "_anonymous_type_" + count.ToString() + "_at_line_" +
                getLineNumber().ToString() + "_of_" + moduleName;
            string prev = localName;
            // If the name pool already holds this name in the anonymous namespace, suffixes "_1",
            // "_2" and so on are tried until an unused one is found, so two anonymous types never
            // share a fingerprint.
            while (pool.getFingerprint(NamespaceUri.ANONYMOUS, prev) != -1)
            {
                uniquifier++;
                prev = localName + "_" + uniquifier.ToString();
            }
            int code = getNamePool().allocateFingerprint(NamespaceUri.ANONYMOUS, prev);
            return new FingerprintedQName("anon", NamespaceUri.ANONYMOUS, prev, code);
        }

        /**
         * Validate an attribute whose value is a non-negative integer or "unbounded".
         * Return the value as an integer where "unbounded" is mapped to -1
         *
         * @param attValue the value of the attribute
         * @return the value as an integer where "unbounded" is mapped to -1; or -1 if the attribute is invalid
         */

        public int processMaxOccurs(string attValue)
        {
            attValue = Whitespace.trim(attValue);
            if (attValue.Equals("unbounded"))
            {
                return -1;
            }
            try
            {
                ConversionResult cr = IntegerValue.stringToInteger(StringView.of(attValue));
                if (cr is ValidationFailure)
                {
                    invalidAttributeValue("maxOccurs", attValue, "Must be numeric or 'unbounded'");
                }
                else if (((IntegerValue)cr).compareTo(int.MaxValue) > 0)
                {
                    warning("maxOccurs value exceeds Saxon limits: taken as unbounded");
                    return -1;
                }
                else if (((IntegerValue)cr).compareTo(0) < 0)
                {
                    invalidAttributeValue("maxOccurs", attValue, "The value is negative");
                }
                else
                {
                    return (int)((IntegerValue)cr).longValue();
                }
            }
            catch (XPathException err)
            {
                invalidAttributeValue("maxOccurs", attValue, "Must be numeric or 'unbounded'");
            }
            return -1;
        }

        /**
         * Validate an attribute whose value is a non-negative integer
         *
         * @param attValue the value of the attribute
         * @return the value as an integer; or -1 if the attribute is invalid
         */

        public int processMinOccurs(string attValue)
        {
            attValue = Whitespace.trim(attValue);
            try
            {
                ConversionResult cr = IntegerValue.stringToInteger(StringView.of(attValue));
                if (cr is ValidationFailure)
                {
                    invalidAttributeValue("minOccurs", attValue, "Must be numeric");
                }
                else if (((IntegerValue)cr).compareTo(int.MaxValue) > 0)
                {
                    // minOccurs is clamped to int.MaxValue instead of being made unbounded.
                    warning("minOccurs value exceeds Saxon limits: taken as " + int.MaxValue);
                    return int.MaxValue;
                }
                else if (((IntegerValue)cr).compareTo(0) < 0)
                {
                    invalidAttributeValue("minOccurs", attValue, "The value is negative");
                }
                else
                {
                    return (int)((IntegerValue)cr).longValue();
                }
            }
            catch (XPathException err)
            {
                invalidAttributeValue("minOccurs", attValue, "Must be numeric");
            }
            return -1;
        }

        protected internal void checkContentModel(int[][] stateTerms,
                                         int[][] stateTargets,
                                         bool allowWildcards)
        {
            var pool = getNamePool();
            int state = 0;
            var iter = iterateChildAxis(AnyGNode.TEST);
            NodeInfo childNode;
            // The child elements drive a finite state machine; stateTerms[s] lists the
            // fingerprints accepted in state s and stateTargets[s] gives the state each one leads
            // to, so both arrays must be parallel for every state.
            while ((childNode = (NodeInfo)iter.next()) != null)
            {
                int match = childNode.getFingerprint();
                int[] terms = stateTerms[state];
                int[] targets = stateTargets[state];
                bool foundMatch = false;
                for (int i = 0; i < terms.Length; i++)
                {
                    if (match == terms[i])
                    {
                        state = targets[i];
                        foundMatch = true;
                        break;
                    }
                }
                if (!foundMatch)
                {
                    // A term of -1 stands for a wildcard, which matches only children outside the
                    // XML Schema namespace and only when allowWildcards is set; exact matches are
                    // tried first.
                    if (allowWildcards && !NamespaceUri.SCHEMA.Equals(childNode.getNamespaceUri()))
                    {
                        for (int i = 0; i < terms.Length; i++)
                        {
                            if (terms[i] == -1)
                            {
                                state = targets[i];
                                foundMatch = true;
                                break;
                            }
                        }
                        if (foundMatch)
                        {
                            continue;
                        }
                    }

                    StringBuilder sb = new StringBuilder(64);
                    if (childNode.getNodeKind() == Type.ELEMENT)
                    {
                        sb.append("Element ").append(Err.wrap(childNode.getDisplayName(), Err.ELEMENT)).append(" cannot appear here: expected ");
                        if (terms.Length == 0)
                        {
                            sb.append("no more child elements");
                        }
                        else if (terms.Length == 1)
                        {
                            sb.append(terms[0] == -1 ? "*" : pool.getEQName(terms[0]));
                        }
                        else
                        {
                            sb.append("one of {");
                            for (int i = 0; i < terms.Length; i++)
                            {
                                sb.append(terms[i] == -1 ? "*" : pool.getEQName(terms[i]));
                                sb.append(i == terms.Length - 1 ? "}" : ", ");
                            }
                        }
                        // " or nothing" is added only when the current state may also end the
                        // content.
                        if (isFinalState(state) && terms.Length != 0)
                        {
                            sb.append(" or nothing");
                        }
                    }
                    else
                    {
                        sb.append("Text node '").append(Err.wrap(childNode.getUnicodeStringValue())).append("' cannot appear here");
                    }
                    // The error is reported on the offending child where it is a schema element,
                    // so its location is used in the message.
                    if (childNode is SchemaElement)
                    {
                        ((SchemaElement)childNode).error(sb.ToString());
                    }
                    else
                    {
                        error(sb.ToString());
                    }
                }
            }
            // After all children are consumed the state must be final; this raises an exception
            // directly rather than going through error(), so it is never counted or passed to the
            // reporter.
            if (!isFinalState(state))
            {
                throw new SchemaException("Content of element is incomplete");
            }
        }

        /// <summary>
        /// The base version treats no state as final, so a subclass that calls checkContentModel
        /// must override this or every call fails.
        /// </summary>
        protected internal virtual bool isFinalState(int state)
        {
            return false;
        }

        /**
         * Parse and validate the namespace attribute of a wildcard: a list of URIs together with
         * the symbolic values ##any, ##other, ##local, ##targetNamespace
         *
         * @param attValue the attribute value
         * @param wildcard the wildcard being modified
         */

        protected internal void processAllowedNamespaces(string attValue, Wildcard wildcard)
        {
            var tokens = new StringTokenizer(attValue, " \t\n\r", false);
            int nrTokens = tokens.countTokens();
            // An empty or all-whitespace value means the wildcard allows no namespaces at all.
            if (nrTokens == 0)
            {
                wildcard.setNoNamespacesAllowed();
            }

            while (tokens.hasMoreTokens())
            {
                string tok = tokens.nextToken();
                // "##any" and "##other" must stand alone; with more than one token the error is
                // reported and the rest of the list is abandoned.
                if (nrTokens > 1)
                {
                    if (NAMESPACE_ANY.Equals(tok) || NAMESPACE_OTHER.Equals(tok))
                    {
                        error(tok + " is not valid when multiple namespaces are listed.");
                        return;
                    }
                }
                if (tok.Equals(NAMESPACE_TARGET))
                {
                    wildcard.addAllowedNamespace(getXSDSchemaElement().getTargetNamespace());
                }
                else if (tok.Equals(NAMESPACE_LOCAL))
                {
                    wildcard.addAllowedNamespace(NamespaceUri.NULL);
                }
                else if (tok.Equals(NAMESPACE_OTHER))
                {
                    // "##other" excludes both no namespace and the target namespace.
                    wildcard.addDisallowedNamespace(NamespaceUri.NULL);
                    wildcard.addDisallowedNamespace(getXSDSchemaElement().getTargetNamespace());
                }
                else if (tok.Equals(NAMESPACE_ANY))
                {
                    // no action (fall straight through)
                }
                else
                {
                    // Any other "##" token is an unknown keyword and is rejected, not taken as a
                    // URI.
                    if (tok.Contains("##"))
                    {
                        error("Invalid namespace URI " + Err.wrap(tok));
                    }
                    else
                    {
                        wildcard.addAllowedNamespace(NamespaceUri.of(tok));
                    }
                }
            }
        }

        /**
         * Parse and validate the disallowed namespaces of a wildcard: a list of URIs together with
         * the symbolic values ##targetNamespace or ##local
         *
         * @param attValue the attribute value
         * @param wildcard the wildcard being modified
         */

        protected internal void processDisallowedNamespaces(string attValue, Wildcard wildcard)
        {
            var tokens = new StringTokenizer(attValue, " \t\n\r", false);
            while (tokens.hasMoreTokens())
            {
                string tok = tokens.nextToken();
                if (tok.Equals(NAMESPACE_TARGET))
                {
                    wildcard.addDisallowedNamespace(getXSDSchemaElement().getTargetNamespace());
                }
                else if (tok.Equals(NAMESPACE_LOCAL))
                {
                    wildcard.addDisallowedNamespace(NamespaceUri.NULL);
                }
                else
                {
                    if (tok.Contains("##"))
                    {
                        error("Invalid namespace URI " + Err.wrap(tok));
                    }
                    else
                    {
                        wildcard.addDisallowedNamespace(NamespaceUri.of(tok));
                    }
                }
            }
        }

        protected internal void processDisallowedQNames(string attValue, Wildcard wildcard)
        {
            var tokens = new StringTokenizer(attValue, " \t\n\r", false);
            while (tokens.hasMoreTokens())
            {
                string tok = tokens.nextToken();
                if (tok.Equals("##defined"))
                {
                    wildcard.setDisallowDefinedNames(true);
                }
                else if (tok.Equals("##definedSibling"))
                {
                    wildcard.setDisallowDefinedSiblings(true);
                }
                else
                {
                    int f = -1;
                    try
                    {
                        // Names are resolved with the default namespace but without the import
                        // check, because a disallowed name may be in a namespace that is not
                        // imported.
                        f = getFingerprint(tok, USE_DEFAULT_NS_WITHOUT_IMPORT);
                    }
                    catch (SchemaException err)
                    {
                        error(err.Message);
                        // After a name that cannot be parsed, the error is reported and the
                        // remaining tokens are still processed.
                        continue;
                    }
                    var uri = getNamePool().getURI(f);
                    // The name's namespace must be one the wildcard already allows, so the
                    // namespace constraints must be set before this is called; the name is added
                    // even when this check fails.
                    if (!wildcard.matches(uri))
                    {
                        error("QName " + Err.wrap(tok, Err.GENERAL) +
                              " is in a namespace that is not allowed by the wildcard");
                    }
                    wildcard.addDisallowedQName(f);
                }
            }
        }

        /**
         * Check that this element, which must be either a local element or a local attribute, is allowed to have
         * a targetNamespace different from the containing schema document. This is allowed only when there
         * is an xs:restriction as an ancestor, but this is not a restriction of Q{http://www.w3.org/2001/XMLSchema}anyType
         *
         * @param elementOrAttribute Used to indicate the "local attribute" component type when this
         *                           method is used to check an
         *                           xs:attribute element with targetNamespace attribute of a restriction.
         * @throws SchemaException if a violation is detected
         */

        public void checkLocalTargetNamespace(string elementOrAttribute)
        {
            // First the element must have an xs:restriction ancestor, then the nearest
            // xs:complexType ancestor is checked; a restriction of xs:anyType is rejected.
            if (iterateAncestorAxis(NamedXNodeType.make(Type.ELEMENT, StandardNames.XS_RESTRICTION, getConfiguration())).next() == null)
            {
                error("A local targetNamespace is allowed only for an " + elementOrAttribute +
                        " declared within an xs:restriction");
                return;
            }
            var restrict = (XSDComplexType)iterateAncestorAxis
                (NamedXNodeType.make(Type.ELEMENT, StandardNames.XS_COMPLEX_TYPE, getConfiguration())).next();
            if (restrict == null)
            {
                error("A local targetNamespace is allowed only within a complex type restriction");
                return;
            }
            var baseType = restrict.getComplexType();
            if (baseType != null && baseType.getBaseTypeFingerprint() == StandardNames.XS_ANY_TYPE)
            {
                error("A local targetNamespace is not allowed on an " + elementOrAttribute +
                        " within a restriction of xs:anyType");
            }
        }

        /**
         * An XPath static context that refers all prefixes to the namespaces declared in the schema element.
         */

        protected internal class XPathStaticContext : IndependentContext
        {
            private readonly SchemaElement schemaElement;
           
            public XPathStaticContext(SchemaElement schemaElement)
                : base(schemaElement.getConfiguration())
            {
                this.schemaElement = schemaElement;
                var config = schemaElement.getConfiguration();
                getPackageData().setSchemaAware(true);
                var lib = new FunctionLibraryList();
                lib.addFunctionLibrary(XPath20FunctionSet.getInstance());
                // The argument 31 and language level 20 set the function set and XPath level
                // offered to schema XPath expressions.
                lib.addFunctionLibrary((getConfiguration().getBuiltInExtensionLibraryList(31)));
                lib.addFunctionLibrary(new ConstructorFunctionLibrary(getConfiguration()));
                lib.addFunctionLibrary(config.getIntegratedFunctionLibrary());
                config.addExtensionBinders(lib);
                setFunctionLibrary(lib);
                setXPathLanguageLevel(20);
            }

            /**
             * Get the namespace resolver.
             *
             * @return the namespace resolver
             */

            public override NamespaceResolver getNamespaceResolver()
            {
                return schemaElement.getAllNamespaces();
            }

            /**
             * Get the executable of the containing schema document.
             *
             * @return the executable, or null if there is no containing xs:schema element
             */

            public override Saxon.Hej.expr.instruct.Executable getExecutable()
            {
                try
                {
                    return schemaElement.getXSDSchemaElement().getExecutable();
                }
                catch (SchemaException)
                {
                    // Without an xs:schema ancestor there is no executable, so null is returned
                    // instead of an exception.
                    return null;
                }
            }
           
        }
    }
}
