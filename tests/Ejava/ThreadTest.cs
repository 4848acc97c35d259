using System.Threading;
using Xunit;
using JThread = Saxon.Ejava.lang.Thread;

namespace Saxon.Tests
{
    public class ThreadTest
    {
        [Fact]
        public void ReportsAPendingInterruptWithoutClearingIt()
        {
            bool before = true, first = false, second = false, sleepInterrupted = false;
            var t = new Thread(() =>
            {
                before = JThread.currentThread().isInterrupted();
                Thread.CurrentThread.Interrupt();
                first = JThread.currentThread().isInterrupted();
                second = JThread.currentThread().isInterrupted();
                try { JThread.sleep(10); } catch (ThreadInterruptedException) { sleepInterrupted = true; }
            });
            t.Start();
            t.Join();
            Assert.False(before);
            Assert.True(first);
            Assert.True(second);
            Assert.True(sleepInterrupted);
        }
    }
}
