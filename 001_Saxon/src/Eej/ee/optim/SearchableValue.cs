using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.expr.sort;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Sequence = Saxon.Hej.om.Sequence;
using AtomicValue = Saxon.Hej.value.AtomicValue;

namespace Saxon.Eej.ee.optim;

/// <summary>
/// An implementation of a value that is particularly useful for values that will be
/// sought repeatedly using a binary search.
/// </summary>
public abstract class SearchableValue : GroundedValue, Sequence
{
    protected internal Item[] value;
    protected internal int end;

    /// <summary>
    /// Determine whether some item in this sequence value matches some item in another sequence value,
    /// using the "=" operator;
    /// </summary>
    /// <param name="use">Expression used to generate <c>this</c></param>
    /// <param name="values">Sequence of values to be transformed using <c>use</c> and compared with this value</param>
    /// <param name="convertUntypedToOther">If true, untyped atomic values should be converted to the type of the other operand.</param>
    /// <param name="comparer">Comparer used for establishing equivalence</param>
    /// <param name="context">Dynamic evaluation context</param>
    /// <param name="specVersion">XPath specification version, for example <c>30</c></param>
    /// <returns>An iteration over the subset of <c>this</c> (the possibly transformed values) that match the given values (which themselves may have been transformed)</returns>
    public abstract SequenceIterator findItems(Expression use, SequenceIterator values, bool convertUntypedToOther, AtomicComparer comparer, XPathContext context, int specVersion);

    /// <summary>
    /// Builds a searchable copy of the remaining items of the iterator, which is consumed fully.
    /// Sequences of fewer than 8 items get a linear-scan implementation, and longer ones get an
    /// IndexedValue.
    /// </summary>
    public static SearchableValue makeSearchableValue(SequenceIterator iter)
    {
        Item[] array;
        int end;
        // When the length is known in advance, the array is sized exactly once. This assumes the
        // iterator delivers exactly getLength() items, because a larger count would overrun the
        // array.
        if (SequenceTool.supportsGetLength(iter)) {
            // consume the iterator into an array
            end = SequenceTool.getLength(iter);
            array = new Item[end];
            int i = 0;
            Item item;
            while ((item = iter.next()) != null) {
                array[i++] = item;
            }
        } else {
            // When the length is unknown, the array grows by doubling. It starts at 20 slots, and
            // at 19 items it is copied to 38 before the next store.
            int requiredSize = 0;
            array = new Item[20];
            Item item;
            while ((item = iter.next()) != null) {
                // The check compares against Length - 1, so the array grows one slot early and is
                // never completely full when a store happens. Because growth is requiredSize * 2
                // and the starting capacity is 20, the new size is never zero.
                if (requiredSize >= array.Length - 1) {
                    array = Ejava.util.Arrays.copyOf<Item>(array, requiredSize * 2);
                }
                array[requiredSize++] = item;
            }
            // Spare capacity is trimmed only when more than 100 slots are unused. Smaller amounts
            // of slack are kept to avoid a second copy, and end records the real count in either
            // case.
            if (array.Length - requiredSize > 100) {
                array = Ejava.util.Arrays.copyOf<Item>(array, requiredSize);
            }
            end = requiredSize;
        }

        // The threshold of 8 compares the item count, not the array length, which may include
        // unused slots.
        if (end < 8) {
            return new SmallSearchableValue(array, end);
        } else {
            return new IndexedValue(array, end);
        }
    }

    /// <summary>
    /// Only the first end slots hold items, so iteration is bounded by end and not by value.Length.
    /// </summary>
    public SequenceIterator iterate()
    {
        return new ArrayIterator.Of<Item>(value, 0, end);
    }


    /// <summary>
    /// An index outside 0..end-1 yields null rather than throwing, and this includes the spare
    /// slots past end.
    /// </summary>
    public Item itemAt(int n) {
        if (n < 0 || n >= end) {
            return null;
        }
        return value[n];
    }

    public int getLength() {
        return end;
    }

   /// <summary>
   /// length is clamped so the sublist does not run past end. With end = 10, start = 7 and length =
   /// 5, the sublist covers indexes 7 to 9. A negative start is treated as 0 and shortens length
   /// by as much, and a start at or past end gives an empty sequence.
   /// </summary>
   public GroundedValue subsequence(int start, int length) {
       if (start < 0) {
           length += start;
           start = 0;
       }
       if (length > end - start) {
           length = end - start;
       }
       if (length <= 0) {
           return EmptySequence.INSTANCE;
       }
       return new SequenceExtent.Of<Item>(ListUtils.SubList<Item>(Ejava.util.Arrays.asList<Item>(value), start, start + length));
    }

    public bool effectiveBooleanValue() {
        return ExpressionTool.effectiveBooleanValue(iterate());
    }

    /**
     * Get the string value of the sequence. This is done by taking the sequence values in order
     * and concatenating the result of converting each to a string, separated by a single space.
     */

    public UnicodeString getUnicodeStringValue() {
        return SequenceTool.getStringValue(this);
    }

    /**
     * Get the string value of the sequence. This is done by taking the sequence values in order
     * and concatenating the result of converting each to a string, separated by a single space.
     */

    public String getStringValue() {
        return SequenceTool.stringify(this);
    }

    /**
     * Get the first item in the sequence
     *
     * @return the first item in the sequence if there is one, or null if the sequence is empty
     */
    public Item head() {
        // This tests the array's capacity, not end. When the array is empty it returns null;
        // otherwise it returns value[0].
        if (value.Length == 0) {
            return null;
        } else {
            return value[0];
        }
    }

    /**
     * Reduce a value to its simplest form. If the value is a closure or a function call package, this has no effect (and returns
     * the value unchanged): the effect is to eliminate those cases where the value is a wrapper around an underlying value or sequence.
     * This wrapper is an internal detail as far as the user is concerned, and it is undesirable to expose it. For example, saxon:evaluate()
     * calls reduce() on the result of its dynamic evaluation, to ensure that the "inner workings" of the evaluator do not escape to the user level.
     *
     * @return the simplified value
     */
    public GroundedValue reduce() {
        // Unwraps to the canonical empty sequence or a single item so that this wrapper is not
        // exposed for trivial sizes.
        int n = getLength();
        if (n == 0) {
            return EmptySequence.INSTANCE;
        } else if (n == 1) {
            return itemAt(0);
        } else {
            return this;
        }
    }

    public virtual GroundedValue materialize() //throws XPathException
    {
        try {
            return SequenceTool.toGroundedValue(iterate());
        } catch (UncheckedXPathException e) {
            // Iteration may raise the unchecked wrapper, and it is converted back to the checked
            // XPathException declared for callers.
            throw e.getXPathException();
        }
    }

    /*@NotNull*/
    public virtual String toShortString() {
        return Err.depictSequence(this).ToString();
    }

    public virtual IEnumerable<Item> asIterable() {
        return new GroundedValueAsIterable(this);
    }

   public virtual bool containsNode(NodeInfo sought) {
        return SingletonIntersectExpression.containsNode(iterate(), sought);
    }
    /// <summary>
    /// Items are appended in argument order after this sequence's own items. The ZenoChain is
    /// reassigned because addAll returns the extended chain.
    /// </summary>
    public virtual GroundedValue concatenate(params GroundedValue[] others) {
        var concatenated = new ZenoChain<Item>();
        concatenated = concatenated.addAll(asIterable());
        foreach (GroundedValue other in others) {
            concatenated = concatenated.addAll(other.asIterable());
        }
        return new ZenoSequence(concatenated);
    }

    /// <summary>
    /// The items are already held in memory, so re-reading them needs no buffering.
    /// </summary>
    public virtual Sequence makeRepeatable() {
        return this;
    }

}

/// <summary>
/// Linear-scan search used for sequences of fewer than 8 items. Each item's use-expression is
/// evaluated once per call, with no index built.
/// </summary>
class SmallSearchableValue : SearchableValue
{

        internal SmallSearchableValue(Item[] array, int end) {
                this.value = array;
                this.end = end;
            }
            private delegate bool EqualityComparer(AtomicValue a, AtomicValue b);

            public override SequenceIterator findItems(Expression use, SequenceIterator values, bool convertUntypedToOther, AtomicComparer comparer, XPathContext context, int specVersion) {
                IList<Item> matches = new List<Item>();
                // A new context with a manual iterator lets `use` be evaluated with each stored
                // item as the context item, without disturbing the caller's focus.
                XPathContext c2 = context.newContext();
                ManualIterator manual = new ManualIterator();
                c2.setCurrentIterator(manual);
                IList<AtomicValue> soughtValues = new List<AtomicValue>();
                // All sought values are read once up front, because they are compared against
                // every stored item. Each supplied item is cast to AtomicValue.
                SequenceTool.supply(values, item => soughtValues.Add((AtomicValue)item));
                // With nothing to seek nothing can match, so the iterator over `this` is skipped
                // entirely.
                if (soughtValues.Count == 0) {
                    return EmptyIterator.INSTANCE;
                }
                EqualityComparer equalityComparer;
                // General comparison applies untypedAtomic conversion to the other operand's type;
                // value comparison does not.
                if (convertUntypedToOther) {
                    equalityComparer = (a, b) =>
                            GeneralComparison.compare(a, OperatorSymbol.FEQ, b, comparer, true, c2, use.getRetainedStaticContext());
                } else {
                    equalityComparer = (a, b) =>
                            ValueComparison.compare(a, OperatorSymbol.FEQ, b, comparer, true);
                }
                // Matches are added in stored order. Each stored item is added at most once,
                // because the search stops at its first match.
                for (int i = 0; i < end; i++) {
                    manual.setContextItem(value[i]);
                    SequenceIterator evaluated = use.iterate(c2);
                    Item it;
                    while ((it = evaluated.next()) != null) {
                        AtomicSequence atoms = it.atomize();
                        bool found = false;
                        foreach (AtomicValue soughtValue in soughtValues) {
                            foreach (AtomicValue candidateValue in atoms) {
                                if (equalityComparer(candidateValue, soughtValue)) {
                                    matches.Add(value[i]);
                                    found = true;
                                    break;
                                }
                            }
                            // These nested breaks leave the loops over sought values and atoms
                            // once a match is found for the current evaluated item.
                            if (found) {
                                break;
                            }
                        }
                        if (found) {
                            // The remaining results of `use` for this item are not needed, so the
                            // iterator is closed early before moving on to the next stored item.
                            evaluated.close();
                            break;
                        }
                    }
                }
                return new ListIterator.Of<Item>(matches);
            }
}
