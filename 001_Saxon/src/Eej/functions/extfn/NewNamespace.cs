/*
 * Creates a standalone namespace node whose name is the prefix from the first argument and whose
 * string value is the namespace URI from the second; an empty prefix is accepted and gives a
 * default-namespace node.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.tree.util;
using Saxon.Hej.trans;
using Saxon.Hej.functions;
using Saxon.Hej.str;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.functions.extfn
{
    public class NewNamespace : SystemFunction {
        public override NodeInfo call(XPathContext context, Sequence[] arguments) {
            Orphan node = new Orphan(context.getConfiguration());
            node.setNodeKind(Type.NAMESPACE);
            string localName = arguments[0].head().getStringValue();
            // A non-empty invalid prefix is rejected with FORG0001 before any node name is set.
            if (localName.Length != 0 && !NameChecker.isValidNCName(StringTool.codePoints(localName))) {
                throw new XPathException("Name of namespace node must be a valid NCName: " + localName, "FORG0001");
            }
            // The prefix is stored as the local part of a name that has no namespace of its own.
            node.setNodeName(new FingerprintedQName("", NamespaceUri.NULL, localName));
            node.setStringValue(arguments[1].head().getUnicodeStringValue());
            return node;
        }
    }
}
