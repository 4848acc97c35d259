/*
 * Java-style task execution types: a Callable produces a value, executors accept Runnables or
 * Callables, and each submission returns a Future whose get method yields the result.
 */
namespace Saxon.Ejava.util.concurrent
{
public delegate V Callable<out V>();


public interface CompletionService<T>
{
    public Future<T> submit(Callable<T> task);
}

public interface Executor
{
    public void execute(Saxon.Ejava.lang.Runnable command);
}

public interface ExecutorService : Executor
{
    public bool awaitTermination();

    public void shutdown();

    public bool isShutdown();

    public Future<T> submit<T>(Callable<T> task);
}

/**
 * Implementation of java.util.concurrent.Future
 */
public interface Future<T>
{
    public T get();
}
}
