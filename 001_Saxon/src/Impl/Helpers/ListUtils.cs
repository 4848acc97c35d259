using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Ejava.lang;
using Saxon.Hej.trans;

namespace Saxon.Impl.Helpers;

public class ListUtils
{

    /// <summary>
    /// end is exclusive. Both paths return a copy, so changes to the result do not reach the input.
    /// </summary>
    public static IList<T> SubList<T>(IList<T> input, int start, int end) {
        if (input is List<T> list) {
            return list.GetRange(start, end - start);
        }
        return input.Skip(start).Take(end - start).ToList();
    }

    public static void Sort<T>(List<T> input, Comparison<T> comparator) {
        try {
            // List.Sort reports a comparator failure as InvalidOperationException, which is
            // rethrown here as UncheckedXPathException with the cause kept.
            input.Sort(comparator);
        } catch (InvalidOperationException err) {
            throw new UncheckedXPathException(err);
        }

    }

    public static void Sort<T>(List<T> input, IComparer<T> comparator) {
        try {
            input.Sort(comparator);
        } catch (InvalidOperationException) {
            // This overload rethrows as InvalidCastException and drops the cause.
            throw new InvalidCastException();
        }

    }

    /**
     * Remove an object from a list. This is handled differently according
     * to whether the argument is an object (<code>ArrayList.remove(Object)</code>)
     * or an <code>int</code> (<code>ArrayList.remove(int)</code>)
     *
     * @param input the input list
     * @param arg   an object which is to be removed, or an int indicating an index to be removed
     * @return the removed object
     * @throws ClassCastException if the argument is of the wrong type
     */

    public static T Remove<T>(IList<T> input, Object arg) {
        // The int test comes first, so for an IList<int> an int argument is always an index, never
        // a value to remove.
        if (arg is int) {
            int p = (int) arg;
            var removed = input[p];
            input.RemoveAt(p);
            return removed;
        } else if (arg is T) {
            var obj = (T) arg;
            // arg is returned even if it was not in the list.
            input.Remove(obj);
            return obj;
        } else {
            throw new ClassCastException();
        }
    }

    /// <summary>
    /// Add all items in a collection to the input list.
    /// </summary>
    public static bool AddAll<T>(IList<T> input, ICollection<T> extra) {
        if (input is List<T> list) {
            list.AddRange(extra);
            // Returns true exactly when extra was non-empty, on either path.
            return extra.Count > 0;
        }

        foreach (var item in extra) {
            input.Add(item);
        }

        return extra.Count > 0;
    }

    public static void TrimToSize<T>(IList<T> input) {
        if (input is List<T> list) {
            list.TrimExcess();
        }
    }

    public static T PollFirst<T>(LinkedList<T> input) where T : class {
        var item = input.First;
        if (item == null) {
            return null;
        }

        input.RemoveFirst();
        return item.Value;
    }

    public static bool EqualLists<T>(IList<T> one, IList<T> two) {
        // Counts are checked first, so both enumerators run out together.
        if (one.Count != two.Count) {
            return false;
        }

        var oneIter = one.GetEnumerator();
        var twoIter = two.GetEnumerator();
        while (oneIter.MoveNext() && twoIter.MoveNext()) {
            if (oneIter.Current != null) {
                if (!oneIter.Current.Equals(twoIter.Current)) {
                    oneIter.Dispose();
                    twoIter.Dispose();
                    return false;
                }
            }
        }

        oneIter.Dispose();
        twoIter.Dispose();
        return true;
    }

    public static int ListHashCode<T>(IList<T> list) {
        // XOR makes the hash independent of order, so equal lists hash alike. Two equal elements
        // cancel out, so [a, a] hashes like the empty list. A null element throws.
        int hashCode = 531642; // mainly for empty lists
        foreach (var o in list) {
            hashCode ^= o.GetHashCode();
        }

        return hashCode;
    }
}
