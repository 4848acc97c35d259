/*
 * Streams a let expression whose bound sequence consumes the streamed input. In that case
 * getWatchMaker inverts the sequence and prepends a push action whose feed collects everything the
 * sequence delivers into a SequenceCollector. On close, the collected value is stored in the
 * variable's local slot and the let's action is run in push mode to the result feed. Otherwise the
 * adjunct that makeStreamingAdjunct creates for the same expression is used. computeStreamability
 * may first mark a context-item binding as inspection-only before applying the base rules.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.@event;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    ///
    /// Streamability extension for a let expression, which is being used to fork a streamed
    /// input file: specifically (let $doc := doc($uri) return <something>{$doc//x}{$doc//y}</something>)
    ///
 public class LetExpressionAdjunct : StreamingAdjunct
    {
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            // The bound sequence; its sweep alone decides which path is taken.
            Expression population = ((LetExpression)getExpression()).getSequence();
            if (Streamability.getSweep(population) == Sweep.CONSUMING) {
                Inversion inversion1 = Inversion.invertExpression(population, forGrouping);
                // The push step is added to the copy rather than to the inversion returned by
                // invertExpression.
                inversion1 = inversion1.copy();
                // The prepended action comes first in the chain, and its feed maker builds the
                // collecting feed that later binds the variable.
                Inversion.PushAction pa = new Inversion.PushAction();
                pa.feedMaker = new FeedMakerForConsumingSelect((LetExpression)getExpression());
                pa.pushMethod = 16;
                pa.streamingChildSequence = 0;
                inversion1.prepend(pa);
                // Each evaluation asks the same prepared inversion for a watch over the given
                // manager, output and context.
                return new WatchMaker((watchManager, output, context) => inversion1.getWatch(watchManager, output, context));
                
            } else {
                // Execute non-streaming; the let expression is unlikely to appear in a truly ascending
                // context, and even if it does we can probably get away with no streaming
                return StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), getExpression()).getWatchMaker(forGrouping);
            }
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            LetExpression let = (LetExpression)getExpression();
            // This rewrite applies only when the let binds the context item and that item is not
            // grounded.
            if (let.getSequence() is ContextItemExpression && contextInfo.getContextItemPosture() != Posture.GROUNDED) {
                // Check for non-inspection references to the bound variable
                if (!hasNonInspectionUsage(let, let.getAction())) {
                    // If every reference to the variable merely inspects it, the sequence operand
                    // is downgraded to inspection usage. This must happen before the base call
                    // below so that the base analysis sees the new usage.
                    let.getSequenceOp().setUsage(OperandUsage.INSPECTION);
                }
            }
            return base.computeStreamability(contextInfo, reasons);
        }

        /// <summary>
        /// Depth-first search of the operand tree under child. It returns true as soon as any
        /// operand is a reference to binding whose usage is not INSPECTION. For example, one such
        /// reference two levels down makes the whole call true, while a tree holding only
        /// inspection references returns false.
        /// </summary>
        private bool hasNonInspectionUsage(LetExpression binding, Expression child)
        {
            foreach (Operand o in child.operands()) {
                if (o.getChildExpression() is VariableReference) {
                    if (((VariableReference)o.getChildExpression()).getBinding() == binding) {
                        if (o.getUsage() != OperandUsage.INSPECTION) {
                            return true;
                        }
                    }
                }
                if (hasNonInspectionUsage(binding, o.getChildExpression())) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Feed maker placed on the prepended push action. It keeps the let expression and creates
        /// a new collecting feed on each call.
        /// </summary>
        private class FeedMakerForConsumingSelect : FeedMaker
        {
            public readonly LetExpression letExpr;

            public FeedMakerForConsumingSelect(LetExpression letExpr)
            {
                this.letExpr = letExpr;
            }
            public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, Saxon.Hej.expr.XPathContext context)
            {
                return new ItemFeedForConsumingSelect(letExpr, output, context);
            }
        }

        /// <summary>
        /// Buffers everything the bound sequence delivers, then binds the variable and runs the
        /// let's action when closed.
        /// </summary>
        private class ItemFeedForConsumingSelect : ItemFeed
        {
            private SequenceCollector collector;
            private ComplexContentOutputter cco;
            public ItemFeedForConsumingSelect(Expression letExpr, ItemFeed output, Saxon.Hej.expr.XPathContext context)
                : base(letExpr, output, context)
            {
            }

            /// <summary>
            /// The collector is created here, after base.open, from the result feed's pipeline
            /// configuration. open must therefore be called before any event method below, since
            /// each of them forwards to cco.
            /// </summary>
            public override void open(Terminator terminator)
            {
                base.open(terminator);
                collector = new SequenceCollector(getResultFeed().getPipelineConfiguration());
                // Every event and item below passes through this outputter, which writes into the
                // collector.
                cco = new ComplexContentOutputter(collector);
            }

            // default methods below just Delegate

            public override void startDocument(int properties)
            {
                cco.startDocument(properties);
            }

            public override void startElement(NodeName elemName, SchemaType typeCode,
                                              Saxon.Hej.s9api.Location location, int properties)
            {
                cco.startElement(elemName, typeCode, location, properties);
            }

            public override void startElement(NodeName elemName, SchemaType type,
                                              AttributeMap attributes, NamespaceMap namespaces,
                                              Saxon.Hej.s9api.Location location, int properties)
            {
                cco.startElement(elemName, type, attributes, namespaces, location, properties);
            }

            public override void endDocument()
            {
                cco.endDocument();
            }

            public override void @namespace(String prefix, NamespaceUri namespaceUri,
                                           int properties)
            {
                cco.@namespace(prefix, namespaceUri, properties);
            }


            public override void attribute(NodeName attName, SimpleType typeCode, String value,
                                           Saxon.Hej.s9api.Location location, int properties)
            {
                cco.attribute(attName, typeCode, value, location, properties);
            }

            public override void endElement()
            {
                cco.endElement();
            }

            public override void characters(Saxon.Hej.str.UnicodeString chars, Saxon.Hej.s9api.Location location, int properties)
            {
                cco.characters(chars, location, properties);
            }

            public override void processingInstruction(String name, Saxon.Hej.str.UnicodeString data, Saxon.Hej.s9api.Location location, int properties)
            {
                cco.processingInstruction(name, data, location, properties);
            }

            public override void comment(Saxon.Hej.str.UnicodeString content, Saxon.Hej.s9api.Location location, int properties)
            {
                cco.comment(content, location, properties);
            }

            /// <summary>
            /// Whole items take the same path into the collector as node events.
            /// </summary>
            public override void append(Item item)
            {
                cco.append(item);
            }

            /// <summary>
            /// Closing is the point where the buffered sequence becomes the variable's value and
            /// the action runs against the feed's context.
            /// </summary>
            public override void close()
            {
                // bind the collected sequence to the let variable
                LetExpression letExpr = (LetExpression)getExpression();
                GroundedValue val = collector.getSequence();
                XPathContext context = getContext();
                // The value goes into the let's own slot, which variable references in the action
                // read.
                context.setLocalVariable(letExpr.getLocalSlotNumber(), val);
                // run the action part of the let expression
                Expression.dispatchTailCall(letExpr.getAction().makeElaborator().elaborateForPush().Invoke(getResultFeed(), context));
                // finish up
                base.close();
            }
        }
    }
}
