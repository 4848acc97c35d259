using System.Collections.Concurrent;
using Saxon.Ejava.util.concurrent;
using Saxon.Hej.om;


namespace Saxon.Eej.ee.parallel
{
    /// <summary>
    /// A subclass of ExecutorCompletionService that provides counting of the number of tasks
    /// that have been submitted to the executor.
    /// </summary>
    /// <typeparam name="V">The type of the result returned by the submitted callables</typeparam>
    public class CountingCompletionService<V> : ExecutorCompletionService<V>
    {

        /// <summary>
        /// Both counters are atomic, so submitting and taking from different threads keeps the
        /// counts consistent.
        /// </summary>
        private readonly AtomicCounter submittedTasks = new AtomicCounter(0);
        private readonly AtomicCounter completedTasks = new AtomicCounter(0);


        /// <summary>
        /// Create a new counting ExecutorCompletionService using the provided
        /// <c>Executor</c> to execute tasks.
        /// </summary>
        /// <param name="executor">the Executor to use</param>
        public CountingCompletionService(Executor executor) : base(executor) { }

        /// <summary>
        /// Creates a counting ExecutorCompletionService using the provided executor and BlockingQueue.
        /// </summary>
        /// <param name="executor">the executor to use</param>
        /// <param name="queue">the queue to use as the completion queue. Normally one dedicated to use only by this service. This queue is treated
        /// as unbounded -- this class may enqueue any number of tasks, but supports optional bounded take and poll methods</param>
        public CountingCompletionService(Executor executor, BlockingCollection<Future<V>> queue) : base(executor, queue) { }


        /// <summary>
        /// Submit a task for execution, incrementing the count of submitted tasks
        /// </summary>
        /// <returns>the Future representing the pending completion of the task</returns>

        public override Future<V> submit(Callable<V> task)
        {
            Future<V> result = base.submit(task);
            // The count goes up only after submission succeeds, so a submit that throws is never
            // counted.
            submittedTasks.incrementAndGet();
            return result;
        }

        /// <summary>
        /// Submit a task for execution, incrementing the count of submitted tasks
        /// </summary>
        /// <returns>the Future representing the pending completion of the task</returns>

        public override Future<V> submit(Saxon.Ejava.lang.Runnable task, V result)
        {
            Future<V> f = base.submit(task, result);
            submittedTasks.incrementAndGet();
            return f;
        }

        /// <summary>
        /// Retrieves and removes the Future representing the next completed task, waiting if none are yet present.
        /// </summary>
        /// <returns>the Future representing the next completed task</returns>

        public override Future<V> take()
        {
            Future<V> f = base.take();
            completedTasks.incrementAndGet();
            return f;
        }

        /// <summary>
        /// Retrieves and removes the Future representing the next completed task, or null if none are present.
        /// </summary>
        /// <returns>the Future representing the next completed task, or null if none are present.</returns>


        public override Future<V> poll()
        {
            Future<V> f = base.poll();
            // A poll that finds nothing returns null and does not change the completed count.
            if (f != null)
            {
                completedTasks.incrementAndGet();
            }
            return f;
        }


        /// <summary>
        /// Return the number of tasks that have been completed (returned by take() or poll()) since the
        /// completion service was created
        /// </summary>
        /// <returns></returns>
        public long getNumberOfCompletedTasks()
        {
            return completedTasks.get();
        }

        /// <summary>
        /// Return the number of tasks that have been submitted to the execution service
        /// via this completion service (by the submit() operation)
        /// </summary>
        /// <returns></returns>
        public long getNumberOfSubmittedTasks() {
            return submittedTasks.get();
        }

        /// <summary>
        /// Ask if the count of completed tasks is still less than the count of submitted tasks
        /// </summary>
        /// <returns>
        /// true if there are known to be uncompleted tasks
        /// </returns>
        public  bool hasUncompletedTasks() {
            // Completed tasks are counted only when their futures are taken or polled. A task that
            // has finished but not been retrieved still counts as uncompleted.
            return completedTasks.get() < submittedTasks.get();
        }
    }
}
