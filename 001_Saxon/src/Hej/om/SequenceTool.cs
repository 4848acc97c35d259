namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>Static helpers for sequences and iterators.</summary>
    public static class SequenceTool
    {
        /// <summary>The result of a comparison whose operands have no defined order.</summary>
        public const int INDETERMINATE_ORDERING = int.MinValue;

        /// <summary>The remaining items of the iterator, held in memory; the iterator is read to its end.</summary>
        public static GroundedValue toGroundedValue(SequenceIterator iterator)
        {
            if (iterator is GroundedIterator gi && gi.isActuallyGrounded())
            {
                return gi.getResidue();
            }
            return SequenceExtent.from(iterator).reduce();
        }

        /// <summary>The most specific item type of the item that can be stated without schema types: its atomic type, node kind or function type.</summary>
        public static type.ItemType getItemType(Item item, type.TypeHierarchy th) => item switch
        {
            AtomicValue av => av.getItemType(),
            NodeInfo node => type.gnode.NodeKindType.of(node.getNodeKind()),
            FunctionItem f => f.getFunctionItemType(),
            _ => type.AnyItemType.getInstance()
        };

        /// <summary>A sequence that reads the iterator only when its items are wanted.</summary>
        public static Sequence toLazySequence(SequenceIterator iterator)
        {
            if (iterator is GroundedIterator gi && gi.isActuallyGrounded())
            {
                return gi.getResidue();
            }
            return new LazySequence(iterator);
        }

        /// <summary>Passes each remaining item of the iterator to the consumer, then closes the iterator.</summary>
        public static void supply(SequenceIterator iterator, ItemConsumer<Item> consumer)
        {
            try
            {
                Item item;
                while ((item = iterator.next()) != null)
                {
                    consumer(item);
                }
            }
            finally
            {
                iterator.close();
            }
        }

        /// <summary>The item as a grounded value, or the empty sequence for null.</summary>
        public static GroundedValue itemOrEmpty(Item item)
        {
            return item == null ? EmptySequence.INSTANCE : item;
        }

        public static Sequence[] makeSequenceArray(int length)
        {
            return new Sequence[length];
        }

        /// <summary>The items as a grounded value.</summary>
        public static GroundedValue fromItems(params Item[] items)
        {
            return SequenceExtent.makeSequenceExtent(items);
        }

        /// <summary>True if the iterator can tell the length of its sequence without reading it.</summary>
        public static bool supportsGetLength(SequenceIterator iter)
        {
            return iter is LastPositionFinder lpf && lpf.supportsGetLength();
        }

        /// <summary>The length of the iterator's sequence; allowed only if <c>supportsGetLength(iter)</c>.</summary>
        public static int getLength(SequenceIterator iter)
        {
            if (!supportsGetLength(iter))
            {
                throw new System.ArgumentException("The iterator cannot tell its length");
            }
            return ((LastPositionFinder)iter).getLength();
        }

        /// <summary>The item at position index (from zero) of the sequence, or null.</summary>
        public static Item itemAt(Sequence sequence, int index)
        {
            if (sequence is GroundedValue gv)
            {
                return gv.itemAt(index);
            }
            if (index < 0)
            {
                return null;
            }
            SequenceIterator iter = sequence.iterate();
            Item item = null;
            for (int i = 0; i <= index; i++)
            {
                item = iter.next();
                if (item == null)
                {
                    return null;
                }
            }
            iter.close();
            return item;
        }

        /// <summary>The string values of the items, separated by single spaces.</summary>
        public static UnicodeString getStringValue(Sequence sequence)
        {
            UnicodeBuilder sb = new UnicodeBuilder();
            bool first = true;
            SequenceIterator iter = sequence.iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                if (!first)
                {
                    sb.append(' ');
                }
                first = false;
                sb.append(item.getUnicodeStringValue());
            }
            return sb.toUnicodeString();
        }

        public static string stringify(Sequence sequence)
        {
            return getStringValue(sequence).ToString();
        }

        /// <summary>An attribute map of the attributes in a list, which must have distinct names.</summary>
        public static AttributeMap attributeMapFromList(System.Collections.Generic.IList<AttributeInfo> list)
        {
            return SmallAttributeMap.of(list);
        }
    }
}
