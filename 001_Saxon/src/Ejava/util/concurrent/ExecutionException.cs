using Saxon.Ejava.lang;

namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// Thrown when the result of a task is asked for and the task failed; the cause is the
    /// exception the task threw.
    /// </summary>
    public class ExecutionException : Throwable
    {
        public ExecutionException(global::System.Exception cause) : base(cause) { }
    }
}
