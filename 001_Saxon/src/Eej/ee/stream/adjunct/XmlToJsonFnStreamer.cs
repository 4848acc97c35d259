namespace Saxon.Eej.ee.stream.adjunct {
    public class XmlToJsonFnStreamer : StreamingAdjunct, Saxon.Eej.ee.stream.feed.FeedMaker {
        public XmlToJsonFnStreamer() {
        }
        public Saxon.Eej.ee.stream.feed.ItemFeed makeItemFeed(Saxon.Eej.ee.stream.watch.WatchManager watchManager, Saxon.Eej.ee.stream.feed.ItemFeed @out, Saxon.Hej.expr.XPathContext context) {
            return new Saxon.Eej.ee.stream.adjunct.XmlToJsonFnStreamer.ToJsonAction(this.getExpression(), @out, context);
        }
        public override Saxon.Eej.ee.stream.watch.WatchMaker getWatchMaker(bool forGrouping) {
            // Any cardinality check is removed, so a streaming pattern can be built from the
            // underlying selection. Without a pattern, null is returned and no streaming watch is
            // made.
            Saxon.Hej.expr.Expression expression = ((Saxon.Hej.expr.SystemFunctionCall)this.getExpression()).getArg(0);
            if (expression is Saxon.Hej.expr.CardinalityChecker) {
                expression = ((Saxon.Hej.expr.CardinalityChecker)expression).getBaseExpression();
            }
            Saxon.Hej.pattern.Pattern sr = Saxon.Eej.ee.stream.StreamingPatternMaker.makeStreamingPattern(expression, this.getConfiguration(), null);
            if (sr != null) {
                return new Saxon.Eej.ee.stream.watch.WatchMaker((Saxon.Eej.ee.stream.watch.WatchManager watchManager, Saxon.Eej.ee.stream.feed.ItemFeed @out, Saxon.Hej.expr.XPathContext context) => {
                    Saxon.Eej.ee.stream.adjunct.XmlToJsonFnStreamer.ToJsonAction action = new Saxon.Eej.ee.stream.adjunct.XmlToJsonFnStreamer.ToJsonAction(this.getExpression(), @out, context);
                    return new Saxon.Eej.ee.stream.watch.Trigger(sr, action, context);
                });
            }
            return null;
        }
        private class ToJsonAction : Saxon.Eej.ee.stream.feed.ItemFeed {
            private Saxon.Hej.ma.json.JsonReceiver receiver;
            private bool indenting;
            private bool foundOneNode;
            public ToJsonAction(Saxon.Hej.expr.Expression functionCall, Saxon.Eej.ee.stream.feed.ItemFeed @out, Saxon.Hej.expr.XPathContext context) : base(functionCall, @out, context) {
            }
            public override void open(Saxon.Eej.ee.stream.watch.Terminator terminator) {
                base.open(terminator);
                Saxon.Hej.expr.SystemFunctionCall expression = (Saxon.Hej.expr.SystemFunctionCall)this.getExpression();
                Saxon.Hej.ma.json.XMLToJsonFn targetFunction = (Saxon.Hej.ma.json.XMLToJsonFn)expression.getTargetFunction(this.getContext());
                int hostLanguageVersion = expression.getRetainedStaticContext().getPackageData().getHostLanguageVersion();
                if (expression.getArity() > 1) {
                    // Options are read only when a second argument is supplied. Otherwise
                    // indenting stays false.
                    System.Collections.Generic.IDictionary<string, Saxon.Hej.om.GroundedValue> m = targetFunction.getDetails().optionDetails.processSuppliedOptions((Saxon.Hej.ma.map.MapItem)expression.getArg(1).evaluateItem(this.getContext()), this.getContext(), hostLanguageVersion);
                    this.indenting = ((Saxon.Hej.value.BooleanValue)Saxon.Impl.Helpers.MapUtils.Get<string, Saxon.Hej.om.GroundedValue>(m, "indent").head()).getBooleanValue();
                }
            }
            public override Saxon.Hej.@event.Receiver startSelectedParentNode(Saxon.Eej.ee.stream.om.FleetingParentNode node, Saxon.Hej.s9api.Location locationId) {
                // The argument must hold exactly one node. A second selected node raises XPTY0004
                // and returns a null receiver, so that node's events are not converted.
                if (this.foundOneNode) {
                    this.dynamicError(new Saxon.Hej.trans.XPathException("Supplied argument to xml-to-json contains more than one node", "XPTY0004"));
                    return null;
                }
                this.foundOneNode = true;
                // The JSON text goes into a string receiver on the next outputter. The receiver is
                // opened here, and close flushes it.
                this.receiver = new Saxon.Hej.ma.json.JsonReceiver(this.getPipelineConfiguration(), this.getContext(), this.getNextOutputter().getStringReceiver(false, locationId));
                this.receiver.setIndenting(this.indenting);
                this.receiver.open();
                return this.receiver;
            }
            /// <summary>
            /// Input always arrives as node events through startSelectedParentNode, so no item is
            /// ever expected here.
            /// </summary>
            public override void append(Saxon.Hej.om.Item item) {
                throw new Saxon.Ejava.lang.AssertionError();
            }
            public override void endSelectedParentNode(Saxon.Hej.s9api.Location locationId) {
            }
            public override void close() {
                // receiver is only set once a node has been selected.
                if (this.receiver != null) {
                    this.receiver.close();
                }
                base.close();
            }
        }
    }
}
