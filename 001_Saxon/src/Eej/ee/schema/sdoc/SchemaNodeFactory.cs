using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using System.Collections.Generic;
using Saxon.Ejava.util;

namespace Saxon.Eej.ee.schema.sdoc;

/// <summary>
/// The class overrides the method that is used to create an ElementImpl, instantiating the correct
/// subclass of ElementImpl depending on the name of the element, and constructing the correct kind
/// of schema component depending on the position of the element within the schema document
/// </summary>
public class SchemaNodeFactory : NodeFactory
{
    private readonly PipelineConfiguration pipe;
    private readonly SchemaCompiler compiler;
    private readonly Saxon.Eej.config.EnterpriseConfiguration config;
    private readonly SchemaElement referrer;

    private readonly Dictionary<string, SchemaElement> idTable =
        new Dictionary<string, SchemaElement>(32);

    public SchemaNodeFactory(SchemaCompiler compiler, PipelineConfiguration pipe, SchemaElement referrer)
    {
        this.compiler = compiler;
        this.pipe = pipe;
        this.config = compiler.getConfiguration();
        this.referrer = referrer;
    }

    public PipelineConfiguration getPipelineConfiguration() => pipe;

    /*@NotNull*/
    public SchemaCompiler getSchemaCompiler() => compiler;

    /// <summary>
    /// Make an element node, choosing the kind of schema element from the element name
    /// and the name of its parent.
    /// </summary>
    /// <param name="parent">The parent node (not known to be a document node)</param>
    /// <param name="elemName">the element name</param>
    /// <param name="elemType">the schema type of the element node</param>
    /// <param name="isNilled">nilled property of the new node</param>
    /// <param name="attlist">the attributes of the new element node</param>
    /// <param name="namespaces">the in-scope namespaces of the new element node</param>
    /// <param name="pipe">the pipeline configuration, used to obtain the name pool</param>
    /// <param name="locationId">module, line and column reference for the node.
    /// For a document or element node the class can normally assume that the system ID is the
    /// one referenced by the LocationProvider, and need not save it separately. The same applies
    /// to the base URI and document URI.</param>
    /// <param name="sequence"> unique number holding document order position</param>
    /// <returns>The constructed element node</returns>
    /*@NotNull*/
    public ElementImpl makeElementNode(/*@NotNull*/ NodeInfo parent,
                                                /*@NotNull*/ NodeName elemName,
                                                SchemaType elemType,
                                                bool isNilled,
                                                AttributeMap attlist,
                                                NamespaceMap namespaces,
                                                PipelineConfiguration pipe,
                                                /*@NotNull*/ Location locationId, int sequence)
    {

        string systemId = null;
        int lineNumber = -1;
        int columnNumber = -1;
        systemId = locationId.getSystemId();
        lineNumber = locationId.getLineNumber();
        columnNumber = locationId.getColumnNumber();
        int nameCode = elemName.obtainFingerprint(pipe.getConfiguration().getNamePool());
        // The parent's fingerprint is passed so that xs:restriction can be mapped to a different
        // component depending on whether it sits under xs:simpleType, xs:simpleContent or anything
        // else.
        SchemaElement element = makeXSDElement(nameCode, parent.getFingerprint());
        
        // Only the outermost xs:schema element triggers the licence check, so a missing
        // schema-validation licence fails once per schema document before any of its children are
        // built.
        if (element is XSDSchemaElement) {
            config.checkLicensedFeature(Saxon.Hej.Configuration.LicenseFeature.SCHEMA_VALIDATION, "schema processing", -1);
        }
        
        // The factory must be attached before initialise runs, so that attribute processing during
        // initialisation can reach registerId and the compiler.
        element.setSchemaNodeFactory(this);
        element.setNamespaceMap(namespaces);
        element.initialise(elemName, elemType, attlist, parent, sequence);
        element.setLocation(systemId, lineNumber, columnNumber);
        return element;
    }

    /// <summary>
    /// Choose which kind of node implementation is needed corresponding to a particular node. In fact
    /// we select the kind of schema component that fits the position of the element within the schema
    /// document
    /// </summary>
    /// <param name="nameCode">The element node's name</param>
    /// <param name="parent">The fingerprint of the element's parent</param>
    /// <returns>The node-tree element</returns>
    /*@NotNull*/
    private SchemaElement makeXSDElement(int nameCode, int parent)
    {
        switch (nameCode)
        {
            case StandardNames.XS_ALTERNATIVE:
                return new XSDAlternative();

            case StandardNames.XS_ANNOTATION:
                return new XSDAnnotation();

            case StandardNames.XS_ASSERT:
                return new XSDAssert();

            // xs:assertion maps to the same component class as xs:assert.
            case StandardNames.XS_ASSERTION:
                return new XSDAssert();

            case StandardNames.XS_ATTRIBUTE:
                return new XSDAttribute();

            // xs:all, xs:choice and xs:sequence all share one compositor class.
            case StandardNames.XS_ALL:
                return new XSDCompositor();

            case StandardNames.XS_ANY:
                return new XSDAny();

            case StandardNames.XS_ANY_ATTRIBUTE:
                return new XSDAnyAttribute();

            case StandardNames.XS_ATTRIBUTE_GROUP:
                return new XSDAttributeGroup();

            case StandardNames.XS_CHOICE:
                return new XSDCompositor();

            case StandardNames.XS_COMPLEX_CONTENT:
                return new XSDComplexContent();

            case StandardNames.XS_COMPLEX_TYPE:
                return new XSDComplexType();

            case StandardNames.XS_DEFAULT_OPEN_CONTENT:
                return new XSDDefaultOpenContent();

            case StandardNames.XS_ELEMENT:
                return new XSDElement();

            case StandardNames.XS_EXTENSION:
                return new XSDExtension();

            case StandardNames.XS_GROUP:
                return new XSDGroup();

            case StandardNames.XS_IMPORT:
                return new XSDImport();

            case StandardNames.XS_INCLUDE:
                return new XSDInclude();

            // xs:key, xs:keyref and xs:unique all share one identity-constraint class.
            case StandardNames.XS_KEY:
                return new XSDIdentityConstraint();

            case StandardNames.XS_KEYREF:
                return new XSDIdentityConstraint();

            case StandardNames.XS_LIST:
                return new XSDList();

            case StandardNames.XS_NOTATION:
                return new XSDNotation();

            case StandardNames.XS_OPEN_CONTENT:
                return new XSDOpenContent();

            case StandardNames.XS_OVERRIDE:
                return new XSDOverride();

            case StandardNames.XS_REDEFINE:
                return new XSDRedefine();

            case StandardNames.XS_RESTRICTION:
                // Any parent other than xs:simpleType or xs:simpleContent, including an unexpected
                // one, yields a complex-content restriction.
                if (parent == StandardNames.XS_SIMPLE_TYPE)
                {
                    return new XSDSimpleTypeRestriction();
                }
                else if (parent == StandardNames.XS_SIMPLE_CONTENT)
                {
                    return new XSDSimpleContentRestriction();
                }
                else
                {
                    return new XSDComplexContentRestriction();
                }

            case StandardNames.XS_SCHEMA:
                // Each xs:schema element gets its own schema object, created with
                // NamespaceUri.NULL, together with the compiler and the referring element from
                // this factory.
                XSDSchemaElement schemaElement = new XSDSchemaElement();
                SingleNamespaceSchema schema = new SingleNamespaceSchema(config, NamespaceUri.NULL);
                schemaElement.setSchema(schema);
                schemaElement.setSchemaCompiler(compiler);
                schemaElement.setReferrer(referrer);
                return schemaElement;

            case StandardNames.XS_SEQUENCE:
                return new XSDCompositor();

            case StandardNames.XS_SIMPLE_CONTENT:
                return new XSDSimpleContent();

            case StandardNames.XS_SIMPLE_TYPE:
                return new XSDSimpleType();

            case StandardNames.XS_UNIQUE:
                return new XSDIdentityConstraint();

            case StandardNames.XS_UNION:
                return new XSDUnion();

            case StandardNames.XS_APPINFO:
            case StandardNames.XS_DOCUMENTATION:
                return new XSDDocumentation();

            case StandardNames.XS_FIELD:
            case StandardNames.XS_SELECTOR:
                return new XSDFieldOrSelector();

            case 531:
            case StandardNames.XS_ENUMERATION:
            case StandardNames.XS_FRACTION_DIGITS:
            case StandardNames.XS_LENGTH:
            case StandardNames.XS_MAX_EXCLUSIVE:
            case StandardNames.XS_MAX_INCLUSIVE:
            case StandardNames.XS_MAX_LENGTH:
            case StandardNames.XS_MAX_SCALE:
            case StandardNames.XS_MIN_EXCLUSIVE:
            case StandardNames.XS_MIN_INCLUSIVE:
            case StandardNames.XS_MIN_LENGTH:
            case StandardNames.XS_MIN_SCALE:
            case StandardNames.XS_PATTERN:
            case StandardNames.XS_EXPLICIT_TIMEZONE:
            case StandardNames.XS_TOTAL_DIGITS:
            case StandardNames.XS_WHITE_SPACE:
                return new XSDFacet();
            case StandardNames.SAXON_PARAM:
                return new SaxonParam();
            case StandardNames.SAXON_PREPROCESS:
                return new SaxonPreprocess();
            case StandardNames.SAXON_DISTINCT:
            case StandardNames.SAXON_ORDER:
                return new XSDFacet();

            default:
                // Names not listed here still produce a node, so an unrecognised element does not
                // stop the tree from being built.
                return new UnknownElement();  // extension element or unknown element
        }
    }

    public TextImpl makeTextNode(NodeInfo parent, UnicodeString content)
    {
        return new TextImpl(content);
    }

    /// <summary>
    /// Returns the error instead of throwing it, so the caller decides how to report it; null means
    /// the id was accepted and recorded.
    /// </summary>
    public /*@Nullable */ SchemaException registerId(string id, SchemaElement element)
    {
        // An id must be a valid NCName; an invalid one is rejected without being recorded.
        if (!NameChecker.isValidNCName(id))
        {
            return new SchemaException("Invalid id value " + Err.wrap(id));
        }
        // The first element to register an id keeps it; a later duplicate is reported and does not
        // replace the entry.
        if (idTable.Get(id) != null)
        {
            return new SchemaException("Non-unique id value " + Err.wrap(id));
        }
        idTable.Put(id, element);
        return null;
    }
}
