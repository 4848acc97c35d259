using System.Threading.Tasks;
using Saxon.Ejava.util.concurrent;
using Xunit;

namespace Saxon.Tests
{
    public class AtomicCounterTest
    {
        [Fact]
        public void ConcurrentIncrementsAreNotLost()
        {
            var counter = new AtomicCounter(5);
            Parallel.For(0, 10000, _ => counter.incrementAndGet());
            Assert.Equal(10005, counter.get());
        }
    }
}
