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

        private sealed class CountingService : ExecutorCompletionService<string>
        {
            public int submissions;
            public CountingService(Executor executor) : base(executor) { }
            public override Future<string> submit(Callable<string> task) { submissions++; return base.submit(task); }
            public override Future<string> submit(Runnable task, string result) { submissions++; return base.submit(task, result); }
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

            var counting = new CountingService(new ThreadPerTask());
            counting.submit(counter, "r").get();
            counting.submit(() => "c").get();
            Assert.Equal(2, counting.submissions);
        }
    }
}
