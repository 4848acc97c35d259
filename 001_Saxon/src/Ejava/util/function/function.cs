/*
 * Java-style functional types: consumers, an int predicate, a generic Predicate interface and a
 * supplier.
 */
using System;

namespace Saxon.Ejava.util.function {

public delegate void Consumer<in T>(T t);

public delegate void BiConsumer<T, U>(T t, U u);

public delegate bool IntPredicate(int x);

public interface Predicate<T>
{
    public bool test(T value);
}

public delegate T Supplier<T>();
}
