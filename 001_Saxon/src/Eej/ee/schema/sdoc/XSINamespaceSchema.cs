/*
 * Creates a SingleNamespaceSchema bound to the schema-instance namespace and adds four attribute
 * declarations. Each declaration is created the same way, then named from StandardNames and given
 * a built-in type.
 */
using Saxon.Hej.tree.linked;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.expr;
using Saxon.Hej.type;
using Saxon.Eej.config;
namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSINamespaceSchema
    {
        /// <summary>
        /// Build the built-in schema document for the<br />
        /// http://www.w3.org/2001/XMLSchema-instance namespace.<br />
        /// This doesn't actually declare any schema components other than the attribute declarations.
        /// </summary>
        /// <param name="config">the Configuration</param>
        /// <returns>a SingleNamespaceSchema object</returns>
        public static PreparedSchema buildSchema(EnterpriseConfiguration config)
        {
            SingleNamespaceSchema doc = new SingleNamespaceSchema(config, NamespaceUri.SCHEMA_INSTANCE);

            // Each declaration takes its configuration from the schema object, cast back to
            // EnterpriseConfiguration.
            AttributeDecl at1 = new AttributeDecl((EnterpriseConfiguration)doc.getConfiguration(), true);
            at1.setAttributeName(StandardNames.getStructuredQName(StandardNames.XSI_TYPE));
            at1.setSimpleType(BuiltInAtomicType.QNAME);
            doc.addAttributeDecl(at1);

            AttributeDecl at2 = new AttributeDecl((EnterpriseConfiguration)doc.getConfiguration(), true);
            at2.setAttributeName(StandardNames.getStructuredQName(StandardNames.XSI_NIL));
            at2.setSimpleType(BuiltInAtomicType.BOOLEAN);
            doc.addAttributeDecl(at2);

            AttributeDecl at4 = new AttributeDecl((EnterpriseConfiguration)doc.getConfiguration(), true);
            at4.setAttributeName(StandardNames.getStructuredQName(StandardNames.XSI_NO_NAMESPACE_SCHEMA_LOCATION));
            at4.setSimpleType(BuiltInAtomicType.ANY_URI);
            doc.addAttributeDecl(at4);

            AttributeDecl at3 = new AttributeDecl((EnterpriseConfiguration)doc.getConfiguration(), true);
            at3.setAttributeName(StandardNames.getStructuredQName(StandardNames.XSI_SCHEMA_LOCATION));
            // xsi:schemaLocation is the only one typed as a list, a sequence of anyURI values;
            // xsi:type is a QName, xsi:nil a boolean and noNamespaceSchemaLocation a single
            // anyURI.
            at3.setSimpleType(BuiltInListType.ANY_URIS);
            doc.addAttributeDecl(at3);

            return doc;
        }

    }
}
