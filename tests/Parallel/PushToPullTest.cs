using System.Threading;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.value;
using Saxon.Impl.Parallel;
using Saxon.Tests.Licence;
using Xunit;

namespace Saxon.Tests.Parallel
{
    public class PushToPullTest
    {
        [Fact]
        public void ProducerWaitsForTheConsumerAndStopsWhenItCloses()
        {
            XPathContext context = new XPathEvaluator(Behind.Config).createExpression("1").createDynamicContext().getXPathContextObject();
            Thread producer = null;
            SequenceIterator iter = new PushToPull((output, c) => {
                // Captured when the lambda runs, so the test can join the producer thread.
                producer = Thread.CurrentThread;
                for (int i = 0; i < 100; i++) output.append(Int64Value.makeIntegerValue(i));
                return null;
            }, context).getIterator();
            Assert.Equal("0", iter.next().getStringValue());
            // After one item is read, the producer must still be blocked partway through its 100
            // appends, so the thread is still alive after two seconds.
            Assert.False(producer.Join(2000));
            iter.close();
            // Closing the iterator must let the blocked producer finish.
            Assert.True(producer.Join(5000));
        }
    }
}
