/*
 * Gives LinkedList Java-style addAll and pollFirst, and exposes a list of items as a
 * SequenceIterator that walks it from the front.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Impl.Helpers;

public class LinkedListUtils
{
    public static bool AddAll<T>(LinkedList<T> input, ICollection<T> extra) {
        foreach (var item in extra) {
            input.AddLast(item);
        }
        // Returns true whenever extra had any element, since each element is appended.
        return extra.Count > 0;
    }

    public static T PollFirst<T>(LinkedList<T> input) where T : class {
        var item= input.First;
        // An empty list gives null instead of throwing, which is why T must be a reference type.
        if (item==null) {
            return null;
        }
        input.RemoveFirst();
        return item.Value;
    }

    public static SequenceIterator GetSequenceIterator<T>(LinkedList<T> input) where T : Item {
        return new LinkedListIterator<T>(input);
    }
}

internal class LinkedListIterator<T> : SequenceIterator where T:Item {
    private readonly IEnumerator<T> enumerator;

    public LinkedListIterator(LinkedList<T> input) {
        enumerator = input.GetEnumerator();
    }
    public void close() {
    }

    public Item next() {
        if (enumerator.MoveNext()) {
            return enumerator.Current;
        } else {
            return null;
        }
    }

    public void discharge() {
    }
}
