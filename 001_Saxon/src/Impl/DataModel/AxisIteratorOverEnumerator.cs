/*
 * Adapts a .NET enumerator to the SequenceIterator protocol, turning each element into an Item
 * through the supplied mapper as next() is called.
 */
namespace Saxon.Impl.DataModel;
using System;

using System.Collections.Generic;

using Saxon.Hej.om;

using Saxon.Hej.z;

using Array = System.Array;

public class AxisIteratorOverEnumerator<J> : SequenceIterator
{
    private IEnumerator<J> baseEnumerator;

    private Func<J, Item> mapper;


    public AxisIteratorOverEnumerator(IEnumerator<J> baseEnumerator, Func<J, Item> mapper)
    {
        this.baseEnumerator = baseEnumerator;
        this.mapper = mapper;
    }

    public Item next()
    {
        if (this.baseEnumerator.MoveNext())
        {
            return this.mapper(this.baseEnumerator.Current);
        }
        else
        {
            // Null signals the end of the sequence to callers, which loop until next() returns
            // null.
            return null;
        }
    }
    public virtual void close()
    {
    }
    public virtual void discharge()
    {
    }
}
