/*
 * Holds an array's members in an immutable list, so each update method leaves this instance
 * unchanged and returns a new ImmArray wrapping the list returned by the ImmutableList operation.
 * Arrays are built from another array, a member list, or a sequence iterator.
 */
namespace Saxon.Impl.DataModel;
using System;

using System.Collections;

using System.Collections.Generic;



using System.Collections.Immutable;

using Saxon.Hej.expr;

using Saxon.Hej.ma.arrays;

using Saxon.Hej.om;

using Saxon.Hej.z;

using Array = System.Array;

using AtomicSequence = Saxon.Hej.om.AtomicSequence;

using AtomicValue = Saxon.Hej.value.AtomicValue;

using IEnumerator = System.Collections.IEnumerator;

using PJConfiguration = Saxon.Hej.Configuration;

using StringWriter = System.IO.StringWriter;


public class ImmArray : AbstractArrayItem
{
    private readonly ImmutableList<GroundedValue> backing;

    public ImmArray(ArrayItem other)
    {
        backing = ImmutableList<GroundedValue>.Empty.AddRange(other.members());
    }

    public ImmArray(IList<GroundedValue> members)
    {
        backing = ImmutableList<GroundedValue>.Empty.AddRange(members);
    }

    private ImmArray(ImmutableList<GroundedValue> backingList)
    {
        backing = backingList;
    }

    /// <summary>
    /// Drains the iterator until it returns null; each item must be a GroundedValue or the cast
    /// throws. An empty iterator gives an empty array.
    /// </summary>
    public static ImmArray from(SequenceIterator iter) {
        ImmutableList<GroundedValue> immutableList = ImmutableList<GroundedValue>.Empty;
        Item next;
        while ((next = iter.next()) != null) {
            immutableList = immutableList.Add((GroundedValue) next);
        }
        return new ImmArray(immutableList);
    }

    public override GroundedValue get(int index)
    {
        return backing[index];
    }

    public override ArrayItem put(int index, GroundedValue newValue)
    {
        return new ImmArray(backing.SetItem(index, newValue));
    }

    public override ArrayItem insert(int position, GroundedValue member)
    {
        return new ImmArray(backing.Insert(position, member));
    }

    public override ArrayItem append(GroundedValue member)
    {
        return new ImmArray(backing.Add(member));
    }

    public override int arrayLength()
    {
        return backing.Count;
    }

    public override bool isEmpty() {
        return backing.IsEmpty;
    }

    public override IEnumerable<GroundedValue> members()
    {
        return backing;
    }

    /// <summary>
    /// end is exclusive: subArray(2, 5) takes a count of 3, the members at positions 2, 3 and 4.
    /// </summary>
    public override ArrayItem subArray(int start, int end)
    {
        return new ImmArray(backing.GetRange(start, end - start));
    }

    public override ArrayItem concat(ArrayItem other)
    {
        // Concatenating an empty array returns this instance itself, with no new list built.
        if (other.arrayLength() == 0)
        {
            return this;
        }
        else if (other is ImmArray otherImmArray)
        {
            return new ImmArray(backing.AddRange(otherImmArray.backing));
        } else
        {
            // An array of another type is first copied into an ImmArray, so the recursive call
            // takes the ImmArray branch.
            ImmArray convertedOther = new ImmArray(other);
            return concat(convertedOther);
        }
    }

    public override ArrayItem remove(int index)
    {
        return new ImmArray(backing.RemoveAt(index));
    }

    public override ArrayItem removeSeveral(IntSet positions)
    {
        ImmutableList<GroundedValue> newBacking = this.backing;
        int[] sortedPositions = new int[positions.size()];
        int i = 0;
        IntIterator iter = positions.iterator();
        while (iter.hasNext())
        {
            sortedPositions[i++] = iter.next();
        }
        // Positions are sorted so that they can be removed from highest to lowest.
        Array.Sort(sortedPositions);

        // Removing from the end keeps the lower indexes valid: removing {1, 3} from [a,b,c,d,e]
        // drops d first, then b, giving [a,c,e].
        i = sortedPositions.Length - 1;
        for (; i >= 0; i--)
        {
            newBacking = newBacking.RemoveAt(sortedPositions[i]);
        }
        return new ImmArray(newBacking);
    }

}
