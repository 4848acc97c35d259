namespace Saxon.Hej.value
{
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /// <summary>
    /// The base of all atomic values. An atomic value is an item, and also a sequence of one
    /// atomic value. Its type label is the most specific type it is known to be an instance of.
    /// </summary>
    public abstract class AtomicValue : Item, AtomicSequence, ConversionResult, AtomicMatchKey
    {
        protected AtomicType typeLabel;

        /// <summary>The type label of the value.</summary>
        public virtual AtomicType getItemType()
        {
            return typeLabel;
        }

        /// <summary>The primitive kind of the value, from its type label.</summary>
        public virtual UType getUType()
        {
            return getItemType().getUType();
        }

        /// <summary>True if the value is NaN; only a numeric value can be.</summary>
        public virtual bool isNaN()
        {
            return false;
        }

        /// <summary>True if the value is of type xs:untypedAtomic.</summary>
        public virtual bool isUntypedAtomic()
        {
            return false;
        }

        public virtual Genre getGenre()
        {
            return Genre.ATOMIC;
        }

        /// <summary>The value as a string, as it is cast to xs:string.</summary>
        public abstract UnicodeString getUnicodeStringValue();

        /// <summary>The primitive type of the value (xs:integer counting as primitive).</summary>
        public abstract BuiltInAtomicType getPrimitiveType();

        /// <summary>A copy of the value labelled with another type, which must be one whose constraints the value meets.</summary>
        public abstract AtomicValue copyAsSubType(AtomicType typeLabel);

        private AtomicMetadata metadata;

        /// <summary>The label that the metadata carries, or null.</summary>
        public ma.map.MapItem getLabel() => metadata?.getLabel();

        /// <summary>A copy of the value with the metadata attached, labeled with the type the metadata gives.</summary>
        public AtomicValue withMetadata(AtomicMetadata metadata)
        {
            AtomicValue v = copyAsSubType(metadata.getType());
            v.metadata = metadata;
            return v;
        }

        public AtomicValue asAtomic() => this;

        /// <summary>
        /// A key that is Equal to the key of every value this one is equal to by the eq operator,
        /// strings compared under the collation (null: codepoints) and date/time values without a
        /// timezone taken to be in the implicit timezone; by XPath 3.1 rules.
        /// </summary>
        public AtomicMatchKey getXPathMatchKey(StringCollator collator, int implicitTimezone)
        {
            return getXPathMatchKey(collator, implicitTimezone, 31);
        }

        /// <summary>As getXPathMatchKey(collator, implicitTimezone), by the rules of the given language version (31, 40...).</summary>
        public virtual AtomicMatchKey getXPathMatchKey(StringCollator collator, int implicitTimezone, int languageVersion)
        {
            return this;
        }

        /// <summary>A key that is Equal to the key of every value that is the same map key (op:same-key) as this one.</summary>
        public virtual AtomicMatchKey asMapKey(int specVersion)
        {
            return this;
        }

        public virtual string getStringValue()
        {
            return getUnicodeStringValue().ToString();
        }

        /// <summary>The canonical lexical form as defined in XML Schema; by default the string value.</summary>
        public virtual UnicodeString getCanonicalLexicalRepresentation()
        {
            return getUnicodeStringValue();
        }

        public virtual AtomicSequence atomize()
        {
            return this;
        }

        public virtual Item head()
        {
            return this;
        }

        public virtual Item itemAt(int n)
        {
            return n == 0 ? this : null;
        }

        public virtual int getLength()
        {
            return 1;
        }

        public virtual SequenceIterator iterate()
        {
            return SingletonIterator.makeIterator(this);
        }

        public virtual GroundedValue subsequence(int start, int length)
        {
            return start <= 0 && start + length > 0 ? this : EmptySequence.INSTANCE;
        }

        /// <summary>The effective boolean value; defined only for the types that override this (FORG0006 otherwise).</summary>
        public virtual bool effectiveBooleanValue()
        {
            throw new XPathException("Effective boolean value is not defined for an atomic value of type " +
                (typeLabel == null ? "unknown" : typeLabel.ToString()), "FORG0006");
        }

        public virtual GroundedValue reduce()
        {
            return this;
        }

        public virtual GroundedValue materialize()
        {
            return this;
        }

        public virtual Sequence makeRepeatable()
        {
            return this;
        }

        public virtual bool isStreamed()
        {
            return false;
        }

        public virtual string toShortString()
        {
            return Err.depictSequence(this);
        }

        public virtual IEnumerable<Item> asIterable()
        {
            return new GroundedValueAsIterable(this);
        }

        public virtual bool containsNode(NodeInfo sought)
        {
            return false;
        }

        public virtual GroundedValue concatenate(params GroundedValue[] others)
        {
            List<Item> items = new List<Item> { this };
            foreach (GroundedValue other in others)
            {
                items.AddRange(other.asIterable());
            }
            return SequenceExtent.makeSequenceExtent(items);
        }

        public IEnumerator<AtomicValue> GetEnumerator()
        {
            yield return this;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString()
        {
            return getStringValue();
        }
    }
}
