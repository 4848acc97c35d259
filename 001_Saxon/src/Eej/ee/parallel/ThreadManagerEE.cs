/*
 * Runs background tasks on a thread pool that is created on first demand and later waits for them
 * to finish. getCompletionService calls activate the first time, which builds the executor and a
 * counting completion service under a lock. waitForChildThreads takes finished outcomes until none
 * remain uncompleted, turns the first failure into an XPathException, and in every case shuts the
 * executor down. If no completion service was ever requested, waiting returns at once.
 */
using System;
using System.Threading;
using Saxon.Eej.config;
using Saxon.Eej.ee.trans;
using Saxon.Ejava.util.concurrent;
using Saxon.Hej.expr;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.parallel
{

    //A ThreadManager for controlling multi-threaded execution

    public class ThreadManagerEE : XPathContextMajor.ThreadManager
    {

        private readonly EnterpriseConfiguration config;

        //  Executor service for doing tasks in a background thread pool 

        private ExecutorService executorService = null;

        //  Completion service for co-ordinating the parallel execution threads 

        private CountingCompletionService<Outcome<bool>> completionService;


        public ThreadManagerEE(EnterpriseConfiguration config) => this.config = config;


        public CountingCompletionService<Outcome<bool>> getCompletionService()
        {
            // The check here is made without the lock; activate repeats it under the lock so only
            // one service is ever created.
            if (completionService == null)
            {
                activate();
            }
            return completionService;
        }

        private void activate()
        {
            lock (this)
            {
                if (completionService == null)
                {
                    int c = config.getResultDocumentThreadsLimit();
                    // A configured limit of 0 or less still gives a pool of one thread.
                    if (c < 1)
                    {
                        c = 1;     // user may use -t:0 to get single-threaded execution 
                    }
                    executorService = config.getMultithreadingFactory().makeExecutorService(c);
                    completionService = new CountingCompletionService<Outcome<bool>>(executorService);
                }
            }
        }

        public override void waitForChildThreads()
        {
            lock (this)
            {
                if (executorService == null)
                {
                    return;  // no asynchronous tasks were initiated
                }
                try
                {

                    // Outcomes are taken in completion order, not submission order.
                    while (completionService.hasUncompletedTasks())
                    {
                        Outcome<bool> outcome = completionService.take().get();
                        if (!outcome.isSuccess())
                        {
                            System.Exception e = outcome.getException();
                            if (!(e is XPathException))
                            {
                                Console.Error.WriteLine(e);
                            }

                            // The first failed outcome ends the wait; a failure that is not
                            // already an XPathException is also written to standard error.
                            throw XPathException.makeXPathException(e);
                        }
                    }

                }
                catch (Exception e) when (e is ThreadInterruptedException || e is ExecutionException)
                {
                    Console.Error.WriteLine(e);
                    throw new XPathException(e);
                }
                finally
                {
                    // Runs on success and on failure alike, and blocks until termination or until
                    // awaitTermination reports otherwise.
                    executorService.shutdown();
                    try
                    {
                        if (!awaitTermination())
                        {
                            Console.Error.WriteLine("Some child xsl:result-document threads have not finished");
                        }
                    }
                    catch (ThreadInterruptedException e)
                    {
                        Console.Error.WriteLine(e);
                    }
                }
            }
        }

        //  Wait for all threads to have terminated 

        private bool awaitTermination() => executorService.awaitTermination();
    }

}
