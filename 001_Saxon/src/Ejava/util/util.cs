using System.Collections.Generic;

namespace Saxon.Ejava.util
{
public interface Collection<E> : System.Collections.Generic.IEnumerable<E>
{
    /// <summary>
    /// Returns the number of elements, which is 0 when empty.
    /// </summary>
    int size();

    bool isEmpty();

    bool contains(E e);

    /// <summary>
    /// Returns false when the collection was not changed, for example a set given a duplicate.
    /// </summary>
    bool add(E e);

    void addAll(Collection<E> additions);
}

/**
 * Implemented natively as IComparer()
 */
public interface Comparator<in T>
{
    /**
     * @param a
     * @param b
     * @returns a negative integer, zero, or a positive integer
     * as the first argument is less than, equal to, or greater
     * than the second.
     */
    int compare(T a, T b);
}

/**
 * Implementation of java.util.Enumeration
 */
public interface Enumeration<T>
{
    /**
     * @returns true if and only if this enumeration object contains
     * at least one more element to provide, false otherwise.
     */
    bool hasMoreElements();

    /**
     * @returns the next element of this enumeration if this enumeration
     * object has at least one more element to provide.
     */
    T nextElement( );
}

public interface Iterator<T>
{
    /// <summary>
    /// Must return true before each call to next.
    /// </summary>
    bool hasNext();

    T next();
}

public interface Queue<T> : Collection<T>
{
    /// <summary>
    /// Returns null when the queue is empty.
    /// </summary>
    public T poll();
}
}
