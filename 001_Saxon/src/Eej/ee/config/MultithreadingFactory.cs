using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.concurrent;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Impl.Parallel;

namespace Saxon.Eej.ee.config {
    /// <summary>
    /// Factory class that can be overridden to provide a custom implementation of
    /// one or more multi-threading classes supporting saxon:iterate
    /// </summary>
    public class MultithreadingFactory
    {
        private readonly EnterpriseConfiguration config;

        public MultithreadingFactory(EnterpriseConfiguration config)
    {
        this.config = config;
    }

        /// <summary>
        /// Create a multithreaded map() implementation
        /// </summary>
        /// <param name="base">the base sequence</param>
        /// <param name="action">the mapping action</param>
        /// <returns>a multithreaded map() implementation</returns>
        public SequenceIterator makeMultithreadedItemMappingIterator(SequenceIterator @base, ItemMappingFunction action)
    {
        // This factory is passed in, so the iterator can ask it for threads or executors.
        return new MultithreadedItemMappingIterator(@base, action, this);
    }

        /// <summary>
        /// Create a ThreadManager. This will happen once for each independent
        /// tree of nested XPathContexts.
        /// </summary>
        /// <returns>a new ThreadManager</returns>
        public XPathContextMajor.ThreadManager makeThreadManager()
    {
        return new Eej.ee.parallel.ThreadManagerEE(config);
    }

    /// <summary>
    /// Factory method to create an ExecutorService
    /// </summary>
    /// <param name="threads">the number of threads needed</param>
    /// <returns>an ExecutorService</returns>
    /// <since>9.9 renamed as MultithreadingFactory.makeExecutorService()</since>
    public ExecutorService makeExecutorService(int threads) {
        // No executor service is provided; this method always returns null.
        return null;
    }

        /// <summary>
        /// Factory method to create a Thread
        /// </summary>
        /// <param name="runnable">the Runnable action to be allocated to the thread</param>
        /// <returns>a new Thread</returns>
        public Thread makeThread(Runnable runnable)
    {
        // The thread is created but not started.
        return new Thread(runnable);
    }

}
}
