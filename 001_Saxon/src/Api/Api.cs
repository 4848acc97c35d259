using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.update;
using Saxon.Hej.s9api;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Api
{
    /// <summary>
    /// Unspecified is -1 so that it falls outside the real tree models.
    /// </summary>
    public enum TreeModel
    {

        /** Classical (slow but highly tested) linked tree */
        LinkedTree,

        TinyTree,

        TinyTreeCondensed,

        /** Allow the processor to use its own choice of tree model */
        Unspecified = -1
    }

    /// <summary>
    /// Determines the mechanism for matching element names in the input to names in the
    /// XSLT or XQuery code.
    /// </summary>
    [Serializable]
    [SuppressMessage("Design", "CA1027:Mark enums with FlagsAttribute", Justification = "Value combinations from application code must not be supported")]
    public enum UnprefixedElementMatchingPolicy
    {
        /// <summary>
        /// Match unprefixed element names to the default namespace; if no default namespace is declared,
        /// match them to elements that have no namespace. This option applies to the XSLT runtime, and to stylesheets
        /// running under XSLT 3.0 and later, where it is the default. It is recommended that this policy should be
        /// used with stylesheets that declare a default namespace, but that set a higher priority for templates that
        /// match elements in no namespace. This is essentially equivalent to using the <c>Filter</c> option with a filter that
        /// matches only names in the default namespace; the difference unlikely to be noticed except by running traces.
        /// </summary>

        DefaultNamespace = 0,

        /// <summary>
        /// Match unprefixed element names to elements in any namespace with that local name.
        /// This is a convenient option for i) processing of multi-namespace documents using XSLT 1.0 stylesheets,
        /// ii) rapid prototyping, where the amount of namespace work needed is minimised, or iii) processing
        /// documents whose structure is only known dynamically.
        /// </summary>
        AnyNamespace = 1,

        /// <summary>
        /// Match unprefixed element names to elements with the same name in the default namespace, if there is a default
        /// namespace; otherwise match them to elements with the same name in no namespace (which is the semantics
        /// of unprefixed element names in XSLT 1.0). This option applies in XSLT 1.0 and XPath 1.0 compatibility mode.
        /// </summary>
        DefaultNamespaceOrNone = 2,

        /// <summary>
        /// Set the unprefixed element naming policy to the default value. The default is <c>DefaultNamespace</c> if running
        /// XSLT 3.0 or later, and <c>DefaultNamespaceOrNone</c> if running XSLT 1.0, XPath 1.0, XQuery 1.0, or XQuery 3.0 or later
        /// using XSLT 1.0 compatibility mode. This is the default behaviour; the only reason to request this behaviour explicitly
        /// is to revert a setting made elsewhere.
        /// </summary>
        Unspecified = 3
    }

    /// <summary>
    /// The numeric values are fixed so that they stay stable for callers.
    /// </summary>
    public enum SchemaValidationMode
    {
        /// <summary>
        /// No schema validation is performed (unless requested using [xsl]:validation='strict' or type='xs:XXX').
        /// Default typed values of nodes are based on element and attribute declarations only where these are
        /// present as a result of DTD validation of the existing node. This option is effective only for newly-built
        /// node trees; existing documents are unaffected.
        /// </summary>
        None = 0,

        /// <summary>
        /// Defines the validation Mode to be strict. If a schema for the source document is loaded, documents will be validated
        /// against the schema, regardless of whether they include xsi:type or xsi:schemaLocation attributes.
        /// </summary>
        Strict = 1,

        /// <summary>
        /// Defines the validation Mode to be lax. The source document or stylesheet is schema-validated if and only if it contains a top-level
        /// xsi:schemaLocation attribute. This is a convenient option for the input to XSLT stylesheets or XQuery queries, because
        /// it means that source documents that do not conform to a schema will run without getting errors, and will nevertheless deliver
        /// results that treat them as untyped documents.
        /// </summary>
        Lax = 2,

        /// <summary>
        /// If this option is selected, any existing validation annotations in the tree will be preserved. Any newly constructed nodes,
        /// or nodes represented in their non-validated form (for example, newly parsed source documents), will be treated in the same
        /// way as if validation were set to lax: that is, they will be validated only if an xsi:schemaLocation attribute is present
        /// referencing a namespace whose components are available in the schema. The option is an appropriate one to use with XSLT
        /// transformations that declare xsl:mode [xsl]:validation="preserve", and also with stylesheets that use the [xsl]:mode attribute.
        /// </summary>
        Preserve = 3,

        /// <summary>
        /// This value is used to ensure that no value is provided locally for validation mode,
        /// but to defer to any value inherited from the caller. This allows the validation mode
        /// to be guided by the xsl:mode declaration when an XSLT transformation is invoked by calling a function.
        /// In all other cases it is synonymous with <c>Strict</c>.
        /// </summary>
        Unspecified = 4
    }

    /// <summary>
    /// Returns the module texts for the URI; locationHints may be empty.
    /// </summary>
    public delegate TextResource[] XQueryResolver(string moduleUri, Uri baseUri, Uri[] locationHints);

    public delegate IEnumerable<IResource> CollectionFinder(Uri collectionUri);

    /// <summary>
    /// May return null to let the default resolution happen.
    /// </summary>
    [Serializable]
    public delegate IResource ResourceResolver(ResourceRequest request);

    public delegate IResource SchemaResolver(string targetNamespace, Uri baseUri, Uri locationHint);

    public delegate IDestination ResultDocumentHandler(string href, Uri baseUri);

    /// <summary>
    /// Interface that may optionally be implemented by a Destination allowing
    /// an action to be defined to be performed when the destination is closed.
    /// </summary>
    public interface IDestination
    {

        /// <summary>
        /// The wrapped engine destination that the output is actually written to.
        /// </summary>
        Saxon.Hej.s9api.Destination UnderlyingDestination { get; }
        /// <summary>
        /// Supply an action to be performed when the Destination is closed
        /// </summary>
        void OnClose(System.Action action);
    }

    public interface IResource {

        /// <summary>
        /// Get the URI of the resource.
        /// </summary>
        Uri ResourceUri { get; }

        /// <summary>
        /// Get the resource in the form of a Saxon XdmItem
        /// </summary>
        /// <returns>the resource</returns>
        XdmItem GetXdmItem();

        /// <summary>
        /// Get the content type (a MIME type) of the resource
        /// </summary>
        /// <returns>the content type, or null if not known</returns>
        string ContentType { get; }

    }

    /// <summary>
    /// StartReporting is called first, then ReportInvalidity once for each failure, then
    /// EndReporting, which supplies the result.
    /// </summary>
    public interface IInvalidityHandler {

        void StartReporting(string systemId);

        void ReportInvalidity(ValidationFailure i);

        XdmValue EndReporting();
    }

    /// <summary>
    /// Defines the signature of the function that may be called to report errors.
    /// </summary>
    /// <param name="error">contains information about the error.</param>
    [Serializable]
    public delegate void ErrorReporter(Error error);

    /// <summary>
    /// The IProcessorInitializer interface may be implemented by classes that are loaded dynamically (using
    /// class name found in a configuration file). Any class that implements this interface will be instantiated
    /// and called (after instantiating a SchemaAware processor object, but before that object is available for
    /// the calling application to access) with a reference to the newly -instantiated Processor instance.
    /// </summary>

    public interface IProcessorInitializer
    {
        /// <summary>
        /// Give this IProcessorInitializer an opportunity to initialize. This is called during creation of a
        /// Processor instance, after creation of the Configuration (but before any attempt to do real work), providing an
        /// opportunity for this IProcessorInitializer to take early action, for example to register its own extension functions.
        /// </summary>
        /// <param name="processor"></param>

        void Initialize(Processor processor);
    }

    /// <summary>
    /// The <c>HostLanguage</c> enumeration distinguishes between the different kinds of source code that
    /// can be handled by Saxon.
    /// </summary>
    public enum HostLanguage
    {
        /// <summary>
        /// The numeric codes are fixed, and 0 means unknown.
        /// </summary>
        UNKNOWN = 0,
        XSLT = 1,
        XQUERY = 2,
        XML_SCHEMA = 3,
        XPATH = 4,
        XSLT_PATTERN = 5
    }

    /// <summary>
    /// Enum defining the possible directions of axis traversal (XPath Axis)
    /// </summary>
    public enum XdmAxis
    {
        /** Ancestor axis (parent, parent's parent, etc) */ Ancestor,
        /** Ancestor-Or-Self axis (self, parent, parent's parent, etc) */ AncestorOrSelf,
        /** Attribute axis (attributes of context node) */ Attribute,
        /** Child axis (children of context node) */ Child,
        /** Decendant axis (children, childrens children, etc) */ Descendant,
        /** Decendant-Or-Self axis (self, children, childrens children, etc) */ DescendantOrSelf,
        /** Following axis */ Following,
        /** Following-Sibling axis */ FollowingSibling,
        /** Namespace axis */ Namespace,
        /** Parent axis (parent of context node (zero or one node)) */ Parent,
        /** Preceding axis */ Preceding,
        /** Preceding-Sibling axis */ PrecedingSibling,
        /** Self axis (context node) */ Self
    }
}
