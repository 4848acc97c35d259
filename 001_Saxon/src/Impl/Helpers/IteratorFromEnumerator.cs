/*
 * Adapts an IEnumerator to the Java-style Iterator by reading one element ahead, so hasNext can
 * answer without advancing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Ejava.util;

namespace Saxon.Impl.Helpers;

public class IteratorFromEnumerator<T> : Iterator<T> {

    IEnumerator<T> enumerator;
    Boolean moreToCome;

    public IteratorFromEnumerator(IEnumerator<T> enumerator) {
        this.enumerator = enumerator;
        // Advances once up front. next then returns the cached element and advances again.
        moreToCome = enumerator.MoveNext();
    }

    public bool hasNext() {
        return moreToCome;
    }

    public T next() {
        var c = enumerator.Current;
        moreToCome = enumerator.MoveNext();
        return c;
    }
}
