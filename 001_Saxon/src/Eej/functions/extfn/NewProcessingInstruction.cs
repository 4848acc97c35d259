/*
 * Creates a standalone processing-instruction node from a target name and a content string,
 * checking the name first and then adjusting the content so it can be written out.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.tree.util;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Impl.Helpers;
using Saxon.Hej.str;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.functions.extfn
{
    public class NewProcessingInstruction : SystemFunction {
        public override NodeInfo call(XPathContext context, Sequence[] arguments) {
            Orphan node = new Orphan(context.getConfiguration());
            node.setNodeKind(Type.PROCESSING_INSTRUCTION);
            string localName = arguments[0].head().getStringValue();
            if (!NameChecker.isValidNCName(StringTool.codePoints(localName))) {
                throw new XPathException("Name of processing instruction must be a valid NCName: " + localName, "XTDE0890");
            }
            // The comparison ignores case, so targets such as xml, XML or XmL are all rejected
            // with XTDE0890.
            if (StringUtils.stringEqualsIgnoreCase(localName, "xml")) {
                throw new XPathException("Name of processing instruction must must not match [Xx][Mm][Ll]: " + localName, "XTDE0890");
            }
            StringValue value = (StringValue)arguments[1].head();
            string valueStr = value == null ? "" : value.getStringValue();
            // An empty second argument gives empty content; each ?> is split to ? > so serialized
            // output cannot end the instruction early, e.g. a?>b becomes a? >b.
            valueStr = valueStr.Replace("?>", "? >");
            node.setNodeName(new FingerprintedQName("", NamespaceUri.NULL, localName));
            node.setStringValue(StringView.tidy(valueStr));
            return node;
        }
    }
}
