using System;
using System.Threading;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.concurrent;
using Xunit;

namespace Saxon.Tests
{
    public class ExecutorCompletionServiceTest
    {
        private sealed class ThreadPerTask : Executor
        {
            public void execute(Runnable command) => new System.Threading.Thread(command.run).Start();
        }

        private sealed class Counter : Runnable
        {
            public int runs;
            public void run() => Interlocked.Increment(ref runs);
        }

        [Fact]
        public void HandsBackFuturesInCompletionOrderAndWrapsFailures()
        {
            var service = new ExecutorCompletionService<string>(new ThreadPerTask());
            Assert.Null(service.poll());
            var gate = new ManualResetEventSlim(false);
            service.submit(() => { gate.Wait(); return "slow"; });
            service.submit(() => "fast");
            Assert.Equal("fast", service.take().get());
            gate.Set();
            Assert.Equal("slow", service.take().get());

            var failure = new InvalidOperationException("boom");
            service.submit(() => throw failure);
            var e = Assert.Throws<ExecutionException>(() => service.take().get());
            Assert.Same(failure, e.InnerException);

            var counter = new Counter();
            Assert.Equal("done", service.submit(counter, "done").get());
            Assert.Equal(1, counter.runs);
        }
    }
}
