using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.util;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class NewAttribute : SystemFunction
    {
        /**
         * Call the function to return an item
         *
         * @param context    the XPath dynamic context
         * @param arguments the actual arguments to be passed
         * @return the result of invoking the function
         * @throws XPathException if a dynamic error occurs within the function
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            Orphan o = new Orphan(context.getConfiguration());
            o.setNodeKind(Type.ATTRIBUTE);

            AtomicValue nameVal = (AtomicValue)arguments[0].head();
            StructuredQName qName;
            // A QName argument keeps its namespace; a string is parsed as a lexical QName against
            // the static namespaces.
            if (nameVal is QNameValue)
            {
                qName = ((QNameValue)nameVal).getStructuredQName();
            }
            else
            {
                qName = StructuredQName.fromLexicalQName(
                        nameVal.getStringValue(),
                        false,
                        2,
                        getRetainedStaticContext());
            }
            
            string prefix = qName.getPrefix();
            string local = qName.getLocalPart();
            NamespaceUri uri = qName.getNamespaceUri();
            // The name xmlns with no namespace would be a namespace declaration, not an attribute.
            if(local.Equals("xmlns") && uri.isEmpty())
            {
                throw new XPathException("Invalid attribute name: xmlns", "XQDY0044");
            }

            // prefix is bogus without a URI, and incorrect on xmlns
            if (uri.isEmpty() && prefix.Length != 0) {
                prefix = "";
            }
            if (prefix.Equals("xmlns")) {
                prefix = "";
            }

            // default prefix/URI combination
            if (prefix.Length == 0 && !uri.isEmpty()) {
                prefix = context.getNamePool().suggestPrefixForURI(uri);
                if (prefix == null) {
                    prefix = "ns0";
                }
            }

            // Rejects the xml prefix with any other URI, and the XML namespace with any other
            // prefix.
            if ((uri.Equals(NamespaceUri.XML)) != "xml".Equals(prefix) ) {
                throw new XPathException("The xml prefix and namespace can only be used together", "XTDE0835");
            }

            qName = new StructuredQName(prefix, uri, local);
            o.setNodeName(new FingerprintedQName(qName, context.getNamePool()));

            Item content = arguments[1].head();
            // An empty content argument gives an attribute with an empty value.
            o.setStringValue(content == null ? EmptyUnicodeString.getInstance() : content.getUnicodeStringValue());

            return o;
        }
    }
}
