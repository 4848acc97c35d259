using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Xunit;

namespace Saxon.Tests.Api
{
    public class DestinationTest
    {
        /// <summary>
        /// Logs its own close in the shared list, so the test can check when it runs relative to
        /// the onClose listeners.
        /// </summary>
        private class SinkDestination : AbstractDestination
        {
            public readonly List<string> log;
            public SinkDestination(List<string> log) { this.log = log; }
            public override Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params) => new Sink(pipe);
            public override void close() => log.Add("close");
        }

        [Fact]
        public void CloseAndNotifyClosesThenRunsListenersInOrderOnlyOnce()
        {
            List<string> log = new List<string>();
            Destination d = new SinkDestination(log);
            d.onClose(() => log.Add("a"));
            d.onClose(() => log.Add("b"));
            d.closeAndNotify();
            // The second call must add nothing. The expected log holds one close, then each
            // listener once, in the order registered.
            d.closeAndNotify();
            Assert.Equal(new[] { "close", "a", "b" }, log);
        }
    }
}
