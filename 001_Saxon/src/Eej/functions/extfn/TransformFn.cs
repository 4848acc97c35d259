/*
 * Runs a compiled stylesheet held in an external-object wrapper against a source node and returns
 * the resulting document tree. Stylesheet parameters are gathered from nodes or maps, and a new
 * controller is initialized with them. Template application then writes into a builder through a
 * sequence normalizer. Transformation errors are converted to XPathException.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Ejavax.xml.transform;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.functions.extfn
{
    public class TransformFn : SystemFunction {
        public override Sequence call(XPathContext context, Sequence[] arguments){
                try {
                    AnyExternalObject val = (AnyExternalObject)arguments[0].head();
                    // An empty stylesheet or source argument yields an empty sequence rather than
                    // an error.
                    if (val == null) {
                        return EmptySequence.INSTANCE;
                    }
                    PreparedStylesheet sheet = (PreparedStylesheet) val.getWrappedObject();
                    NodeInfo sourceNode = (NodeInfo) arguments[1].head();
                    if (sourceNode == null) {
                        return EmptySequence.INSTANCE;
                    }
                    XsltController controller = sheet.newController();
                    GlobalParameterSet parameters = new GlobalParameterSet();
                    // Each item of the third argument adds parameters: element and attribute nodes
                    // by their own name, document nodes by each child element, and maps by each
                    // entry.
                    if (arguments.Length == 3) {
                        SequenceIterator iter = arguments[2].iterate();
                        for (Item item;(item = iter.next()) != null;) {
                            if (item is NodeInfo) {
                                switch (((NodeInfo)item).getNodeKind()) {
                                    case Type.ELEMENT:
                                    case Type.ATTRIBUTE:
                                        setTransformerParameter((NodeInfo)item, parameters);
                                        break;
                                    case Type.DOCUMENT:
                                        foreach (NodeInfo child in ((NodeInfo)item).children(NodeKindType.ELEMENT)) {
                                            setTransformerParameter(child, parameters);
                                        }
                                        break;
                                    default:
                                        throw new XPathException(
                                                "Parameters passed to saxon:transform() must be element, attribute, or document nodes");
                                }
                            } else if (item is MapItem) {
                                // A string key gives a parameter name with no namespace and a
                                // QName key is used as is; entries with any other key type are
                                // skipped without error.
                                foreach (KeyValuePair kvp in ((MapItem) item).keyValuePairs()) {
                                    AtomicValue key = kvp.key;
                                    GroundedValue value = kvp.value.materialize();
                                    if (key is StringValue) {
                                        parameters.put(new StructuredQName("", NamespaceUri.NULL,
                                                        key.getStringValue()), value);
                                    } else if (key is QNameValue) {
                                        parameters.put(((QNameValue) key).getStructuredQName(), value);
                                    }
                                }
                            } else {
                                throw new XPathException(
                                        "Parameters passed to saxon:transform() must be nodes");
                            }
                        }
                    }
                    Builder builder = context.getController().makeBuilder();
                    if (builder is TinyBuilder) {
                        ((TinyBuilder) builder).setStatistics(context.getConfiguration().getTreeStatistics().RESULT_TREE_STATISTICS);
                    }
                    // This is set before initializeController so it is in force when the gathered
                    // parameters are applied.
                    controller.setApplyFunctionConversionRulesToExternalVariables(true);
                    controller.initializeController(parameters);
                    // The normalizer wraps the builder so the output sequence is assembled into
                    // one tree, whose root is read back after applyTemplates; a transformation
                    // that produced no root gives an empty sequence.
                    Receiver receiver = new SequenceNormalizerWithSpaceSeparator(builder);
                    controller.applyTemplates(sourceNode, receiver);
                    NodeInfo node = builder.getCurrentRoot();
                    if (node == null) {
                        return EmptySequence.INSTANCE;
                    } else {
                        return node;
                    }
                } catch (TransformerException e) {
                    // A TransformerException from any step is rethrown as an XPathException.
                    throw XPathException.makeXPathException(e);
                }
            }

            /// <summary>
            /// Adds one parameter named after the node, with the node's atomized value; callers
            /// only pass nodes here.
            /// </summary>
            private static void setTransformerParameter(Item param, GlobalParameterSet parameters)
            {
                NodeName name = NameOfNode.makeName((NodeInfo) param);
                AtomicSequence value = param.atomize();
                parameters.put(name.getStructuredQName(), value);
            }
    }
}
