using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.jiter;
using Saxon.Hej.value;
using Saxon.Hej.type;
using Saxon.Hej.z;

using AtomicSequence = Saxon.Hej.om.AtomicSequence;
using BooleanValue = Saxon.Hej.value.BooleanValue;
using GroundedValue = Saxon.Hej.om.GroundedValue;
using Int64Value = Saxon.Hej.value.Int64Value;
using Item = Saxon.Hej.om.Item;

namespace Saxon.Eej.ee.validate
{
    /**
     * An XPath value that is an atomic value of type xs:string, with its value held
     * in a byte array encoding the codepoints as single bytes.
     */

    public class CompactStringValue : AtomicSequence
    {

        /// <summary>
        /// Holds Latin-1 codepoints, one per byte. For example, byte 0xE9 stands for U+00E9. The
        /// array is shared with the source and is not copied.
        /// </summary>
        private readonly byte[] value;  // each byte is effectively treated as unsigned

        /**
         * Create a CompactStringValue from a byte array holding one codepoint per byte
         *
         * @param content the codepoints of the string value
         */

        public CompactStringValue(byte[] content)
        {
            value = content;
        }

        /**
         * Try to make a CompactStringValue; fail if it's not possible
         * @param str the string value
         * @return the compact string value if successful
         */

        public static CompactStringValue tryToMake(UnicodeString str)
        {
            // Byte-backed strings reuse their bytes directly. Any other string is copied codepoint
            // by codepoint.
            if (str is Twine8)
            {
                return new CompactStringValue(((Twine8)str).getByteArray());
            }
            else if (str is Slice8)
            {
                return new CompactStringValue(((Slice8)str).asByteArray());
            }
            else
            {
                // Sized by codepoint length. Any codepoint above 255 makes the method give up and
                // return null, so callers must check for null.
                byte[] bytes = new byte[str.length32()];
                IntIterator iter = str.codePoints();
                int i = 0;
                while (iter.hasNext())
                {
                    int c = iter.next();
                    if (c > 255)
                    {
                        return null;
                    }

                    // Masking keeps the low eight bits. Values above 127 are stored as negative
                    // signed bytes but stand for the same codepoints.
                    bytes[i++] = (byte)(c & 0xff);
                }

                return new CompactStringValue(bytes);
            }
        }

        /**
         * Return this value as an Item.
         *
         * @return the item itself
         */

        public Item head()
        {
            // A new StringValue is built on every call, so repeated calls do not return the same
            // object.
            return new StringValue(new Twine8(value));
        }

        /**
         * Return an iteration over the sequence
         *
         */

        public SequenceIterator iterate()
        {
            return SingleAtomicIterator.makeIterator((StringValue)head());
        }

        /**
         * Get the value of a given numbered item in the sequence. A sequence of length 1 is
         * considered to be its own head item.
         *
         * @param n the item that is required, counting from zero
         * @return the nth item in the sequence if it exists, or null otherwise.
         */

        public Item itemAt(int n)
        {
            return n == 0 ? (StringValue)head() : null;
        }


        /**
         * Get the length of the sequence
         */

        public int getLength()
        {
            return 1;
        }

        /**
         * Get the canonical lexical representation as defined in XML Schema. This is not always the same
         * as the result of casting to a string according to the XPath rules. For example the
         * canonical representation for xs:double is scientific notation.
         *
         * @return the canonical lexical representation if defined in XML Schema; otherwise, the result
         *         of casting to string according to the XPath/XQuery/XSLT rules
         */

        public UnicodeString getCanonicalLexicalRepresentation()
        {
            // this is known to be an xs:string, so it is already in canonical form
            return getUnicodeStringValue();
        }

        public override bool Equals(Object obj)
        {
            // Equality holds only between two compact values with identical bytes. A StringValue
            // with the same text is never equal.
            return obj is CompactStringValue && Ejava.util.Arrays.Equals(value, ((CompactStringValue)obj).value);
        }

        public override int GetHashCode()
        {
            int result = 0;
            // Sign extension makes each byte above 127 count as a negative number. Equal arrays
            // still hash the same, which is all Equals needs.
            foreach (int i in value)
            {
                result = 31 * result + i;
            }

            return result;
        }

        /**
         * Return the string value of an xs:string as a UnicodeString.
         *
         * @return for example, the string "tiger"
         */
        public UnicodeString getUnicodeStringValue()
        {
            return new Twine8(value);
        }

        /**
         * Return the value in the form of a string
         *
         * @return the string value
         */

        public String getStringValue()
        {
            return getUnicodeStringValue().ToString();
        }

        public GroundedValue subsequence(int start, int length)
        {
            return ((StringValue)head()).subsequence(start, length);
        }

        public bool effectiveBooleanValue()
        {
            // Follows the XPath rule that the empty string is false. For example, "0" is true
            // because it has length 1.
            return value.Length != 0; // empty string is false, all others true
        }

        public GroundedValue reduce()
        {
            return (StringValue)head();
        }

        public IEnumerator<AtomicValue> GetEnumerator()
        {
            return new MonoIterator<AtomicValue>((StringValue)head());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override String ToString()
        {
            return getUnicodeStringValue().ToString();
        }


        /**
         * Create a copy of this sequence
         *
         * @return the materialized sequence
         */

        public virtual GroundedValue materialize()
        {
            try
            {
                return SequenceTool.toGroundedValue(iterate());
            }
            catch (UncheckedXPathException e)
            {
                throw e.getXPathException();
            }
        }

        /**
         * Return a readable string representation of the sequence, useful in error messages.
         * The representation will often be an abbreviation, the goal is to show enough information to give the
         * context, without so much information that the message becomes cluttered
         *
         * @return the sequence in the form of a string.
         */

        public virtual String toShortString()
        {
            return Err.depictSequence(this).ToString();
        }

        /**
         * Return an Iterable over the sequence
         *
         * @return an iterable over the items in the sequence
         */
        public virtual IEnumerable<Item> asIterable()
        {
            return new GroundedValueAsIterable(this);
        }


        /**
         * Test whether a given node is a member of this sequence, under node identity
         */
        public virtual bool containsNode(NodeInfo sought)
        {
            return SingletonIntersectExpression.containsNode(iterate(), sought);
        }

        /**
         * Construct a list consisting of the results of concatenating zero or more
         * grounded values to this sequence.
         *
         * @param others the additional grounded values to be concatenated
         * @return the combined sequence
         */
        public virtual GroundedValue concatenate(params GroundedValue[] others)
        {
            var items = new ZenoChain<Item>();
            items = items.addAll(asIterable());
            foreach (GroundedValue other in others)
            {
                items = items.addAll(other.asIterable());
            }

            return new ZenoSequence(items);
        }

        /**
         * Return the sequence as a Sequence, at least as lazily
         * as the original. If the original is grounded, the
         * result may be the value unchanged.
         *
         * @return the sequence unchanged
         */
        public virtual Sequence makeRepeatable()
        {
            return this;
        }
    }
}
