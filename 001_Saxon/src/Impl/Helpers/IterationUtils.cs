using System;
using System.Collections.Generic;

namespace Saxon.Impl.Helpers;

public class IterationUtils
{
    /// <summary>Applies the action to each element in turn, as Iterable.forEach does.</summary>
    public static void forEach<T>(IEnumerable<T> elements, Action<T> action) {
        foreach (T element in elements) {
            action(element);
        }
    }
}
