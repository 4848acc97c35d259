/*
 * Creates a standalone text node holding the string value of its single argument; an empty
 * argument gives a text node with a zero-length value rather than no node.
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
    public class NewText : SystemFunction {
        public override NodeInfo call(XPathContext context, Sequence[] arguments) {
            Orphan node = new Orphan(context.getConfiguration());
            node.setNodeKind(Type.TEXT);
            Item val = arguments[0].head();
            node.setStringValue(val == null ? EmptyUnicodeString.getInstance() : val.getUnicodeStringValue());
            return node;
        }
    }
}
