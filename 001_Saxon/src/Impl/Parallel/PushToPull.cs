using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Saxon.Eej.config;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Impl.Parallel
{

    /// <summary>
    ///  The <code>PushToPull</code> class wraps a Push-mode expression as a SequenceIterator.
    ///  Delivery of results is decoupled by writing the results to a queue, using a separate thread for the
    ///  "push" side. This cannot be used when there is a risk of deadlock; specifically, it cannot be used
    ///  if the expression might contain a wait expression that is waiting for another thread to do some work,
    ///  nor if the expression might write to a secondary result document.
    /// </summary>
    public class PushToPull
    {
        private readonly PushEvaluator pusher;
        private readonly XPathContext context;
        /// <summary>
        /// The channel is bounded to 50 entries, so the producer is held back once that many
        /// outcomes are waiting unread.
        /// </summary>
        private readonly Channel<Outcome<Item>> channel = Channel.CreateBounded<Outcome<Item>>(50);
        
        public PushToPull(PushEvaluator pusher, XPathContext context)
        {
            this.pusher = pusher;
            this.context = context;
        }


        /**
        /// Get a SequenceIterator over the results of the expression. This actually starts another thread
        /// to do the evaluation. Delivery of results is decoupled by writing the results to a queue, using
        /// a separate thread for the "push" side.
        */
        public SequenceIterator getIterator()
        {
            EnterpriseConfiguration config = (EnterpriseConfiguration) context.getConfiguration();
            Provider provider = new Provider(pusher, channel, context);
            // The evaluation runs on a new thread started before the iterator is returned, so
            // outcomes may begin to fill the channel before the first next().
            Thread providerThread = new Thread(() => provider.run());
            providerThread.Start();
            return new PushToPullIterator(providerThread, channel);
        }
        
        // Sentinel item marking the end of the result sequence
        private static readonly Item STOPPER = new StringValue("stopper");
        
        // The class responsible for running the push query and handling the results
        private class Provider
        {
            private readonly XPathContext context;
            private readonly Channel<Outcome<Item>> queue;
            private readonly PushEvaluator pusher;

            // Create a provider that runs the push evaluator and writes its results to the queue.

            public Provider(PushEvaluator pusher, Channel<Outcome<Item>> queue, XPathContext context)
            {
                this.pusher = pusher;
                this.queue = queue;
                this.context = context;
            }

            /**
            /// Call the expression to push results into the queue
            */
            
            public void run()
            {
                // The pipeline carries the caller's context, so the pushed output is produced with
                // the same dynamic context.
                PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
                pipe.setXPathContext(context);
                QueueWriter receiver = new QueueWriter(queue, pipe);
                try
                {
                    pusher(new ComplexContentOutputter(receiver), context);
                    // The stopper is queued only after the evaluator returns normally. On an
                    // XPathException an error outcome is queued instead.
                    queue.Writer.WriteAsync(new Outcome<Item>(STOPPER));
                } catch (QuitParsingException e)
                {
                    // When the quit came from the consumer, nothing more is written. Otherwise the
                    // channel is completed, so a waiting reader sees it closed and ends the
                    // sequence.
                    if (!e.isNotifiedByConsumer())
                    {
                        try
                        {
                            queue.Writer.Complete();
                        }
                        catch (XPathException err)
                        {
                            // ignore, consumer doesn't want to know
                            Console.Error.WriteLine(err);
                        }
                    }
                }
                catch (XPathException e)
                {
                    // The error travels as an outcome so it is rethrown on the consumer's thread
                    // from next().
                    receiver.notify(e);
                }
                catch (Exception e)
                {
                    receiver.notify(XPathException.makeXPathException(e));
                }
            }
        }
        
        // The Receiver to receive output from the push pipeline and write it to a thread-safe queue
        private class QueueWriter : SequenceWriter
        {
            private readonly Channel<Outcome<Item>> queue;
            public QueueWriter(Channel<Outcome<Item>> queue, PipelineConfiguration pipe) : base(pipe)
            {
                this.queue = queue;
            }

            public override void write(Item item)
            {
                // Checking for interruption before each write lets the producer stop once this
                // thread is interrupted. The true flag marks the quit as coming from the consumer,
                // which run() uses to skip completing the channel.
                if (Saxon.Ejava.lang.Thread.currentThread().isInterrupted())
                {
                    throw new QuitParsingException(true);
                }
                try
                {
                    queue.Writer.WriteAsync(new Outcome<Item>(item)).AsTask().Wait();
                }
                catch (ThreadInterruptedException _)
                {
                    // The consumer thread must have been interrupted (because the consumer has finished)
                    // This exception is caught in QuitParsingException._quit()
                    throw new QuitParsingException(true);
                }
            }

            public void notify(XPathException exception)
            {
                try
                {
                    queue.Writer.WriteAsync(new Outcome<Item>(exception));
                }
                catch (ThreadInterruptedException _)
                {
                    // nothing to do; the consumer must have gone away anyway
                }
            }
        }
        
        // The SequenceIterator that maps the results in the queue into a sequence
        private class PushToPullIterator : SequenceIterator
        {
            private readonly Thread provider;
            private readonly Channel<Outcome<Item>> queue;
            private bool allDone = false;
            public PushToPullIterator(Thread provider, Channel<Outcome<Item>> queue)
            {
                this.provider = provider;
                this.queue = queue;
            }

            public Item next()
            {
                // After close() or a closed channel, the iterator keeps returning null without
                // touching the channel.
                if (allDone)
                {
                    return null;
                }
                try
                {
                    var task = queue.Reader.ReadAsync().AsTask();
                    try
                    {
                        // This blocks the consumer thread until an outcome arrives or the channel
                        // is closed.
                        task.Wait(); // if the consumer terminates early, the producer can hang around on put()
                    }
                    catch (Exception e) when (e is ChannelClosedException || e is AggregateException)
                    {
                        // if the producer finishes, reading from the queue may throw this exception
                        return null;
                    }
                    var outcome = task.Result;
                    if (outcome.isSuccess())
                    {
                        Item result = outcome.getResult();
                        // The stopper is matched by reference, so only that instance ends the
                        // sequence. A string item "stopper" produced by the expression is
                        // delivered as normal.
                        return result == PushToPull.STOPPER ? null : result;
                    }

                    // An error outcome from the producer thread surfaces here as an unchecked
                    // exception on the consumer side.
                    throw new UncheckedXPathException(XPathException.makeXPathException(outcome.getException()));
                }
                catch (ChannelClosedException _)
                {
                    allDone = true;
                    return null;
                } catch (ThreadInterruptedException e)
                {
                    throw new UncheckedXPathException(XPathException.makeXPathException(e));
                }

            }

            public void close()
            {
                // This marks the iterator finished and interrupts the producer thread, which may be
                // waiting for room in the channel.
                allDone = true;
                provider.Interrupt();
            }

            public void discharge()
            {
                // no-op
            }
        }
        
    }
}
