using System.Threading;

namespace Saxon.Ejava.lang
{
    /// <summary>
    /// A thread of execution, backed by a .NET thread.
    /// </summary>
    public class Thread
    {
        private readonly global::System.Threading.Thread thread;

        /// <summary>
        /// Makes a thread, not yet started, that will call the runnable's run method.
        /// </summary>
        public Thread(Runnable runnable)
        {
            thread = new global::System.Threading.Thread(runnable.run);
        }

        private Thread(global::System.Threading.Thread thread)
        {
            this.thread = thread;
        }

        public static Thread currentThread() => new Thread(global::System.Threading.Thread.CurrentThread);

        /// <summary>
        /// Pauses the calling thread; an interrupt while sleeping throws ThreadInterruptedException.
        /// </summary>
        public static void sleep(long millis) => global::System.Threading.Thread.Sleep(global::System.TimeSpan.FromMilliseconds(millis));

        /// <summary>
        /// True if this thread has an interrupt pending. The pending interrupt is left in place.
        /// Only the current thread can be asked, since .NET reports a pending interrupt only to the
        /// thread itself.
        /// </summary>
        public bool isInterrupted()
        {
            if (thread != global::System.Threading.Thread.CurrentThread)
            {
                throw new IllegalStateException("isInterrupted can only be asked of the current thread");
            }
            try
            {
                global::System.Threading.Thread.Sleep(0);
                return false;
            }
            catch (ThreadInterruptedException)
            {
                thread.Interrupt();
                return true;
            }
        }
    }
}
