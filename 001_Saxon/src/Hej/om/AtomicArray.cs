namespace Saxon.Hej.om
{
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>A sequence of atomic values held in a list, such as the typed value of a list-typed node.</summary>
    public class AtomicArray : AtomicSequence
    {
        /// <summary>
        /// Shared empty instance, which subsequence returns for every empty result.
        /// </summary>
        public static readonly AtomicArray EMPTY_ATOMIC_ARRAY = new AtomicArray(new List<AtomicValue>());

        private readonly IList<AtomicValue> content;

        /// <summary>An array over the list, which is not copied and must not change afterwards.</summary>
        public AtomicArray(IList<AtomicValue> content)
        {
            this.content = content;
        }

        /// <summary>An array of the remaining items of the iterator, which must all be atomic values.</summary>
        public AtomicArray(SequenceIterator iter)
        {
            List<AtomicValue> list = new List<AtomicValue>();
            Item item;
            while ((item = iter.next()) != null)
            {
                // Any item that is not an AtomicValue makes this cast throw InvalidCastException,
                // and no array is built.
                list.Add((AtomicValue)item);
            }
            content = list;
        }

        /// <summary>
        /// Null for an empty array.
        /// </summary>
        public virtual Item head() => content.Count == 0 ? null : content[0];

        public virtual SequenceIterator iterate() => new ListIterator.Of<AtomicValue>(content);

        public virtual Item itemAt(int n) => n >= 0 && n < content.Count ? content[n] : null;

        public virtual int getLength() => content.Count;

        public virtual GroundedValue subsequence(int start, int length)
        {
            // A negative start shortens the length by the same amount: start -1, length 3 over
            // five items selects positions 0 and 1.
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            // Clamp to the items remaining. A start past the end makes length negative, which
            // gives the empty array.
            if (length > content.Count - start)
            {
                length = content.Count - start;
            }
            if (length <= 0)
            {
                return EMPTY_ATOMIC_ARRAY;
            }
            // The slice is copied, so the result does not keep the whole source list alive.
            List<AtomicValue> list = new List<AtomicValue>(length);
            for (int i = start; i < start + length; i++)
            {
                list.Add(content[i]);
            }
            return new AtomicArray(list);
        }

        public virtual UnicodeString getUnicodeStringValue() => SequenceTool.getStringValue(this);

        public virtual string getStringValue() => getUnicodeStringValue().ToString();

        public virtual UnicodeString getCanonicalLexicalRepresentation()
        {
            UnicodeBuilder sb = new UnicodeBuilder();
            // Canonical forms are joined by single spaces, with none at either end. An empty array
            // gives an empty string.
            for (int i = 0; i < content.Count; i++)
            {
                if (i > 0)
                {
                    sb.append(' ');
                }
                sb.append(content[i].getCanonicalLexicalRepresentation());
            }
            return sb.toUnicodeString();
        }

        /// <summary>
        /// Enumerates the held list directly, without copying it.
        /// </summary>
        public IEnumerator<AtomicValue> GetEnumerator() => content.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
