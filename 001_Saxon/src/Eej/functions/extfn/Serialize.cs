/*
 * Serializes a node to a string using output properties chosen by the second argument. When called
 * from an XSLT package, a string names one of the stylesheet's named output definitions; elsewhere
 * it names the output method. An xsl:output element node is read into properties directly. The
 * node is then copied through a serializer receiver that writes to an in-memory writer.
 */
using System;
using System.IO;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.expr;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.functions.extfn
{
    public class Serialize : SystemFunction {
        public override StringValue call(XPathContext context, Sequence[] arguments)  {
            NodeInfo node = (NodeInfo)arguments[0].head();
            // An empty first argument yields a zero-length string without serializing.
            if (node == null) {
                return StringValue.EMPTY_STRING;
            }
            Properties qProp = null;
            SerializationProperties sProp;
            Item formatItem = arguments[1].head();
            StringWriter writer;
            PipelineConfiguration pipe;
            Receiver er;
            if (formatItem is StringValue) {
                string format = formatItem.getStringValue();
                PackageData pd = getRetainedStaticContext().getPackageData();
                if (pd is StylesheetPackage) {
                    StructuredQName qName;
                    try {
                        // The name is resolved with the static namespace context; a parse failure
                        // is reported as an invalid format name, and a name with no matching
                        // output definition as an unknown format.
                        qName = StructuredQName.fromLexicalQName(
                                format, false, 2, getRetainedStaticContext());
                    } catch (XPathException e) {
                        throw new XPathException(
                                "Invalid output format name " + format + ". " + e.Message);
                    }
                    qProp = ((StylesheetPackage)pd).getNamedOutputProperties(qName);
                    if (qProp == null) {
                        throw new XPathException("Unknown output format " + format);
                    }
                    sProp = new SerializationProperties(qProp);
                } else {
                    sProp = new SerializationProperties();
                    // Outside a stylesheet package the string is taken as the serialization
                    // method, e.g. xml or text.
                    sProp.setProperty("method", format);
                }
            } else if (formatItem is NodeInfo && ((NodeInfo)formatItem).getNodeKind() == Type.ELEMENT &&
                    ((NodeInfo)formatItem).getNamespaceUri().Equals(NamespaceUri.XSLT) &&
                    ((NodeInfo)formatItem).getLocalPart().Equals("output")) {
                // Only an element named output in the XSLT namespace reaches here; its attributes
                // are processed into properties using the current dynamic context.
                qProp = new Properties();
                ResultDocument.processXslOutputElement((NodeInfo)formatItem, qProp, context);
                sProp = new SerializationProperties(qProp);
            } else {
                throw new XPathException(
                        "The second argument of saxon:serialize must either be a string literal, or an xsl:output element");
            }
            writer = new StringWriter();
            SerializerFactory sf = context.getConfiguration().getSerializerFactory();
            pipe = context.getController().makePipelineConfiguration();
            // The pipeline carries the current dynamic context, and the receiver must be opened
            // before the copy and closed after it so the writer holds the complete output.
            pipe.setXPathContext(context);
            er = sf.getReceiver(new StreamResult(writer), sProp, pipe);
            er = ProxyReceiverWithExpandedStreamResult.eliminate(er);
            er.open();
            node.copy(er, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, Loc.NONE);
            er.close();
            return new StringValue(writer.ToString());
        }
    }
}
