using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type.gnode;

namespace Saxon.Eej.ee.schema.sdoc;

/**
 * A class representing a schema document. This is essentially a Saxon tree that knows what
 * is the target namespace, and knows how to check whether
 * the document is in source or compiled form.
 */
public class SchemaDocument
{
    /*@Nullable*/
    private readonly TreeInfo document;

    /**
     * Create a schema document
     * @param doc the parsed document
     */
    public SchemaDocument(TreeInfo doc)
    {
        this.document = doc;
    }

    /**
     * Get the tree holding the schema document
     * @return the document tree
     */
    public TreeInfo getDocument() {
        return document;
    }

    /**
     * Ask whether the document is in the "source" representation read directly from the
     * schema document. Includes documents that have been preprocessed by an XSLT transformation
     * @return true if the document is in the source representation (schema element is xs:schema)
     */
    public bool isSourceSchemaDocument()
    {
        // A document counts as source form only when its first element child is an
        // XSDSchemaElement node, not just an element named xs:schema.
        return getXSDSchemaElement() != null;
    }

    /**
     * Ask whether the document is in the compiled representation
     * @return true if the outermost element of the document is in the SCM namespace
     */
    public bool isCompiledSchemaDocument()
    {
        // Only the first element child of the root is examined; a document with no element
        // children yields null here and so reports false.
        var element = (NodeInfo) document.getRootNode().iterateChildAxis(NodeKindType.ELEMENT).next();
        if (element == null)
        {
            return false;
        }
        // The source and compiled forms are determined independently, so a document may report
        // neither.
        return element.getNamespaceUri().Equals(NamespaceUri.SCM);
    }

    /**
     * Get the root element of the schema document, if it is an "xs:schema" element
     * @return the xs:schema element, or null if the schema document is not currently
     * in xs:schema form.
     */
    public XSDSchemaElement getXSDSchemaElement()
    {
        var first = (NodeInfo) document.getRootNode().iterateChildAxis(NodeKindType.ELEMENT).next();
        // Returns null both for an empty document and for one whose outermost element is some
        // other node class.
        return first is XSDSchemaElement ? (XSDSchemaElement)first : null;
    }

    /*@Nullable*/
    /**
     * Return the target namespace of the document (the targetNamespace attribute of the
     * xs:schema element). Returns null if there is no xs:schema element
     * @return the targetNamespace, or null
     */
    public NamespaceUri getTargetNamespace()
    {
        // Null propagates when there is no xs:schema element, so callers cannot tell that case
        // apart from a null target namespace.
        return getXSDSchemaElement()?.getTargetNamespace();
    }
}
