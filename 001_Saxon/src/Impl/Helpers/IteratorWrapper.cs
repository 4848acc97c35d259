using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Impl.Helpers;

/// <summary>A SequenceIterator over the items of a .NET enumerator.</summary>
public class IteratorWrapper : SequenceIterator
{
    private readonly IEnumerator<Item> enumerator;

    public IteratorWrapper(IEnumerator<Item> enumerator) {
        this.enumerator = enumerator;
    }

    public Item next() => enumerator.MoveNext() ? enumerator.Current : null;
}
