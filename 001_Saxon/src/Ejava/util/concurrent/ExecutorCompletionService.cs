using System;
using System.Collections.Concurrent;
using System.Threading;
using Saxon.Ejava.lang;

namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// Runs submitted tasks on an executor and hands back their futures in the order the tasks
    /// finish, through take (blocking) and poll (non-blocking).
    /// </summary>
    public class ExecutorCompletionService<V> : CompletionService<V>
    {
        private readonly Executor executor;
        private readonly BlockingCollection<Future<V>> completionQueue;

        public ExecutorCompletionService(Executor executor) : this(executor, new BlockingCollection<Future<V>>()) { }

        /// <summary>
        /// The executor is first used when a task is submitted, so a service made before any
        /// executor exists (null) can still be created and polled.
        /// </summary>
        public ExecutorCompletionService(Executor executor, BlockingCollection<Future<V>> completionQueue)
        {
            this.executor = executor;
            this.completionQueue = completionQueue ?? throw new NullPointerException();
        }

        public virtual Future<V> submit(Callable<V> task)
        {
            if (task == null)
            {
                throw new NullPointerException();
            }
            return execute(task);
        }

        /// <summary>
        /// Runs task and, once it has finished, completes with the given result.
        /// </summary>
        public virtual Future<V> submit(Runnable task, V result)
        {
            if (task == null)
            {
                throw new NullPointerException();
            }
            return execute(() => { task.run(); return result; });
        }

        /// <summary>
        /// Not routed through the overridable submit methods, so a subclass that counts
        /// submissions sees each task once.
        /// </summary>
        private Future<V> execute(Callable<V> task)
        {
            var future = new QueueingFuture(task, completionQueue);
            executor.execute(future);
            return future;
        }

        /// <summary>
        /// Removes and returns the future of the next task to finish, waiting for one if needed.
        /// </summary>
        public virtual Future<V> take() => completionQueue.Take();

        /// <summary>
        /// Removes and returns the future of a finished task, or null if none has finished.
        /// </summary>
        public virtual Future<V> poll() => completionQueue.TryTake(out Future<V> f) ? f : null;

        /// <summary>
        /// The pending result of one task: run by the executor, it records the outcome and then
        /// queues itself as completed.
        /// </summary>
        private sealed class QueueingFuture : Runnable, Future<V>
        {
            private readonly Callable<V> task;
            private readonly BlockingCollection<Future<V>> completionQueue;
            private readonly ManualResetEventSlim done = new ManualResetEventSlim(false);
            private V result;
            private Exception failure;

            internal QueueingFuture(Callable<V> task, BlockingCollection<Future<V>> completionQueue)
            {
                this.task = task;
                this.completionQueue = completionQueue;
            }

            public void run()
            {
                try
                {
                    result = task();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                done.Set();
                completionQueue.Add(this);
            }

            /// <summary>
            /// Waits for the task, then returns its result, or throws ExecutionException wrapping
            /// what the task threw.
            /// </summary>
            public V get()
            {
                done.Wait();
                if (failure != null)
                {
                    throw new ExecutionException(failure);
                }
                return result;
            }
        }
    }
}
