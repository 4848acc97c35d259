using System.Collections.Generic;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trace;
using Xunit;

namespace Saxon.Tests.Trace
{
    public class TraceListenerTest
    {
        /// <summary>
        /// Logs each enter and leave. An enter from a trace() call adds its label and the value's
        /// string.
        /// </summary>
        private class Recorder : TraceListener
        {
            internal readonly List<string> events = new List<string>();

            /// <summary>
            /// properties["value"] is read only when a label is present.
            /// </summary>
            public void enter(Traceable info, IDictionary<string, object> properties, XPathContext context) =>
                events.Add("enter" + (properties.TryGetValue("label", out object label) ? " " + label + "=" + ((Item)properties["value"]).getStringValue() : ""));

            public void leave(Traceable info) => events.Add("leave");

            public void startCurrentItem(Item item) { }

            public void endCurrentItem(Item item) { }
        }

        [Fact]
        public void AListenerIsToldOfTracedExpressionsAndTraceCalls()
        {
            XPathExpression exp = new XPathEvaluator(new Configuration()).createExpression("trace((1, 2), 'n')");
            XPathDynamicContext dc = exp.createDynamicContext();
            Recorder recorder = new Recorder();
            dc.getXPathContextObject().getController().setTraceListener(recorder);
            // The outer enter/leave pair comes from the wrapping TraceExpression. All events are
            // recorded during iterate(), before the result is read.
            SequenceIterator result = new TraceExpression(exp.getInternalExpression()).iterate(dc.getXPathContextObject());
            Assert.Equal("enter, enter n=1, leave, enter n=2, leave, leave", string.Join(", ", recorder.events));
            Assert.Equal("12", string.Concat(SequenceTool.toGroundedValue(result).asIterable().Select(i => i.getStringValue())));
            // With no listener, trace() still returns its input unchanged.
            dc.getXPathContextObject().getController().setTraceListener(null);
            Assert.Equal("1 2", string.Join(" ", exp.evaluate(dc).Select(i => i.getStringValue())));
        }
    }
}
