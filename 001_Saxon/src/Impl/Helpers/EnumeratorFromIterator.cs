/*
 * Adapts a Java-style Iterator so it can be used as an IEnumerator, for example in foreach. Each
 * MoveNext asks hasNext, then pulls the item with next and caches it for Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Ejava.util;

namespace Saxon.Impl.Helpers;

public class EnumeratorFromIterator<T> : IEnumerator<T> {
    Iterator<T> iter;

    public EnumeratorFromIterator(Iterator<T> iter) {
        this.iter = iter;
    }

    public bool MoveNext() {
        if (iter.hasNext()) {
            _Current = iter.next();
            return true;
        } else {
            // Past the end, Current reads as default(T), for example null for a reference type.
            _Current = default(T);
            return false;
        }
    }

    internal T _Current;
    public T Current {
        get { return _Current; }
    }

    Object System.Collections.IEnumerator.Current {
        get { return Current; }
    }

    public void Reset() {
        throw new NotSupportedException();
    }

    public void Dispose() {


    }
}
