/*
 * Parses an atomic HTML input into a document. call reads the options map, falling back to an
 * empty map, extracts fail-on-error and encoding, and passes them with the static base URI to a
 * helper that builds the tree. Html5Converter is a receiver filter that puts each element into the
 * XHTML, SVG or MathML namespace by keeping a stack of the namespace in force.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.@event;
using Saxon.Eej.functions.extfn;
using Saxon.Impl.Helpers;
using Saxon.Hej.type;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class ParseHtml : Parse {
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            AtomicValue html = (AtomicValue)arguments[0].head();
            if (html == null) {
                // empty sequence supplied for $value argument
                return EmptySequence.INSTANCE;
            }
            // The options argument is optional. When it is absent or empty, an empty map is
            // processed instead, so option processing always runs on a map.
            MapItem supplied = null;
if (arguments.Length >= 2) {
            supplied = (MapItem) arguments[1].head();
        }
            if (supplied == null) {
                supplied = EmptyMap.INSTANCE_40;
            }

            IDictionary<string, GroundedValue> details = getDetails().optionDetails.processSuppliedOptions(supplied, context, 40);

            BooleanValue fail = (BooleanValue)MapUtils.Get(details, "fail-on-error");
            // An absent fail-on-error option counts as false, and an absent encoding is passed on
            // as null.
            bool failOnError = fail != null && fail.getBooleanValue();

            StringValue encodingVal = (StringValue)MapUtils.Get(details, "encoding");
            string encoding = encodingVal != null ? encodingVal.getStringValue() : null;

            string baseUri = getRetainedStaticContext().getStaticBaseUriString();

            return buildHtmlDocument(html, failOnError, encoding, baseUri, context);
        }

        private static Sequence buildHtmlDocument(AtomicValue html, bool failOnError, string encoding, string baseUri, XPathContext context) {
            return Saxon.Impl.Helpers.ParseHtml.BuildHtmlDocument(html, failOnError, encoding, baseUri, context);
        }

        public class Html5Converter : ProxyReceiver
        {
            /// <summary>
            /// Holds the initial XHTML entry plus one entry per open element, so the top is always
            /// the namespace of the current element. Every startElement pushes and every endElement
            /// pops, which keeps the stack balanced.
            /// </summary>
            private readonly Stack<NamespaceUri> nsStack = new Stack<NamespaceUri>();

            public Html5Converter(Receiver next) : base(next)
            {
                nsStack.Push(NamespaceUri.XHTML);
            }

            /// <summary>
            /// An svg element switches to SVG, a math element to MathML, and any other element
            /// inherits its parent's namespace. For html &gt; svg &gt; circle followed by p, the
            /// namespaces are XHTML, SVG, SVG and then, after the pops, XHTML.
            /// </summary>
            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Saxon.Hej.s9api.Location location, int properties)
            {
                NamespaceMap map = namespaces;
                if (elemName.getLocalPart().Equals("svg"))
                {
                    nsStack.Push(NamespaceUri.SVG);
                }
                else if (elemName.getLocalPart().Equals("math"))
                {
                    nsStack.Push(NamespaceUri.MATHML);
                }
                else
                {
                    nsStack.Push(nsStack.Peek());
                }
                // Each element is renamed without a prefix into the chosen namespace, and that
                // namespace is bound as the default, so the element's original prefix and
                // namespace are dropped.
                map = map.put("", nsStack.Peek());
                NodeName nodeName = new FingerprintedQName("", nsStack.Peek(), elemName.getLocalPart());
                base.startElement(nodeName, type, attributes, map, location, properties);

            }

            public override void endElement()
            {
                nsStack.Pop();
                base.endElement();
            }
        }
    }
