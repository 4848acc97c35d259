using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.ee.config;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Impl.Parallel;

/**
 * The {@code MultithreadedItemMappingIterator} class applies a supplied function to every item in a sequence. It evaluates
 * the results in parallel using the DotNetParallel API
 */

public class MultithreadedItemMappingIterator : ItemMappingIterator
{
    private readonly IEnumerator<Item> result;
    
    public MultithreadedItemMappingIterator(SequenceIterator inputIterator, ItemMappingFunction action, MultithreadingFactory factory) 
        : base(inputIterator, action)
    {
        // A mapping function may return null to drop an item, so nulls are not passed on.
        result = MappingEnumerable(InputAsEnumerable(inputIterator), action.mapItem, getMaxThreads()).Where(item => item != null).GetEnumerator();
    }

    private static IEnumerable<Item> InputAsEnumerable(SequenceIterator iter)
    {
        Item item = iter.next();
        while (item != null)
        {
            yield return item;
            item = iter.next();
        }
    }

    private static int getMaxThreads() {
        var count = Environment.ProcessorCount;
        // This keeps the degree of parallelism at least 1, since WithDegreeOfParallelism rejects
        // values below 1.
        return count <= 0 ? 1 : count;
    }

    public override Item next()
    {
        if (!result.MoveNext())
        {
            return null;
        }
        return result.Current;
    }
    
    /// <summary>
    /// Implementation of a parallel select function adapted from
    ///  https://stackoverflow.com/a/25097712
    /// </summary>
    private static IEnumerable<TResult> MappingEnumerable<TSource, TResult>(IEnumerable<TSource> source, Func<TSource, TResult> mapping, int degreeOfParallelism)
    {
        // NoBuffering makes workers take input items one at a time, so the SequenceIterator is
        // pulled on demand rather than read ahead in chunks.
        var partitioner = Partitioner.Create(source, EnumerablePartitionerOptions.NoBuffering);
        var parallelPartitioner = partitioner.AsParallel();
        // AsOrdered keeps results in input order, so next() delivers mapped items in sequence
        // order.
        var orderedParallelPartitioner = parallelPartitioner.AsOrdered();
        var fixedDegreeOfParallelism = orderedParallelPartitioner.WithDegreeOfParallelism(degreeOfParallelism);
        // NotBuffered passes each result on as soon as its turn in order comes, instead of waiting
        // for a batch.
        var completelyNonbufferedMerge = fixedDegreeOfParallelism.WithMergeOptions(ParallelMergeOptions.NotBuffered);
        return completelyNonbufferedMerge.Select(mapping);
    }
    
}
