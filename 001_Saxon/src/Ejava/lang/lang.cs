/*
 * Java-style comparison, iteration and runnable-task interfaces; Iterable also supports .NET
 * enumeration.
 */
namespace Saxon.Ejava.lang
{

public interface Comparable<T>
{
    public int compareTo(T other);
}


public interface Iterable<T> : global::System.Collections.Generic.IEnumerable<T>
{
    Saxon.Ejava.util.Iterator<T> iterator();
}

public interface Runnable
{
    public void run();
}
}
