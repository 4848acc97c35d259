/*
 * Runs a compiled XQuery expression held in an external-object wrapper and returns its result
 * lazily. A fresh dynamic context is set up with a context item and with external parameters. The
 * parameters take their names and atomized values from supplied nodes, and the query is then
 * iterated against that context.
 */
using System;
using Saxon.Ejava.util;
using Saxon.Hej.query;
using Saxon.Hej.functions;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trans;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.functions.extfn
{
    public class QueryFn : SystemFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            AnyExternalObject val = (AnyExternalObject)arguments[0].head();
            // An empty first argument returns null here, not an empty sequence.
            if (val == null) {
                return null;
            }
            XQueryExpression exp = (XQueryExpression) val.getWrappedObject();

            DynamicQueryContext dynamicContext = new DynamicQueryContext(context.getConfiguration());
            // When a second argument is present it alone decides the context item, so an empty
            // second argument leaves the query with no context item even if the caller has one.
            if (arguments.Length >= 2) {
                Item item = arguments[1].head();
                if (item != null) {
                    dynamicContext.setContextValue(item);
                }
            } else {
                Item item = context.getContextItem();
                if (item != null) {
                    dynamicContext.setContextValue(item);
                }
            }
            if (arguments.Length == 3) {
                SequenceIterator iter = arguments[2].iterate();
                // Each parameter item must be a node: an element or attribute becomes one
                // parameter named after the node, and a document node contributes one parameter
                // per child element; other node kinds and non-nodes raise an error.
                for (Item item; (item = iter.next()) != null;) {
                    if (item is NodeInfo) {
                        switch (((NodeInfo)item).getNodeKind()) {
                            case Type.ELEMENT:
                            case Type.ATTRIBUTE:
                                AtomicSequence value = item.atomize();
                                dynamicContext.setParameter(
                                        NameOfNode.makeName((NodeInfo)item).getStructuredQName(), value);
                                break;
                            case Type.DOCUMENT:
                                foreach (NodeInfo child in ((NodeInfo)item).children(NodeKindType.ELEMENT)) {
                                    AtomicSequence value2 = child.atomize();
                                    dynamicContext.setParameter(
                                            NameOfNode.makeName(child).getStructuredQName(), value2);
                                }
                                break;
                            default:
                                throw new XPathException(
                                        "Parameters passed to saxon:query() must be element, attribute, or document nodes");
                        }
                    } else {
                        throw new XPathException(
                                "Parameters passed to saxon:query() must be nodes");
                    }
                }
            }
            return SequenceTool.toLazySequence(exp.iterator(dynamicContext));
        }
    }
}
