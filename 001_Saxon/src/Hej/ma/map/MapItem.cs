namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An XDM map: an immutable set of entries whose keys are atomic values, distinct under op:same-key
    /// (compared through AtomicValue.asMapKey). A map is also a function of arity one from key to value.
    /// Updates return a new map and leave this one unchanged.
    /// </summary>
    public abstract class MapItem : FunctionItem, MapOrArray
    {
        /// <summary>The duplicates option xsl:record gives map:merge by default: a repeated key is an error.</summary>
        public static readonly StringValue xslRecordDuplicatesAction = new StringValue("reject");

        /// <summary>The value bound to the key, or null if the map has no such entry.</summary>
        public abstract GroundedValue get(AtomicValue key);

        /// <summary>The value bound to the string key, or null if the map has no such entry.</summary>
        public GroundedValue getU(UnicodeString key) => get(new StringValue(key));

        public abstract int size();

        public virtual bool isEmpty() => size() == 0;

        public virtual AtomicIterator keys() => new KeyIterator(keyValuePairs().GetEnumerator());

        public abstract IEnumerable<KeyValuePair> keyValuePairs();

        /// <summary>Export the map (in a literal) as a mapItem element holding each key followed by its value.</summary>
        public void export(trace.ExpressionPresenter @out)
        {
            @out.startElement("mapItem");
            foreach (KeyValuePair pair in keyValuePairs())
            {
                expr.Literal.exportAtomicValue(pair.key, @out);
                expr.Literal.makeLiteral(pair.value).export(@out);
            }
            @out.endElement();
        }

        /// <summary>A map with the given entry added, replacing any entry with the same key.</summary>
        public abstract MapItem put(AtomicValue key, GroundedValue value);

        /// <summary>A map without the entry for the given key (this map if there is none).</summary>
        public abstract MapItem remove(AtomicValue key);

        /// <summary>True if every key is an instance of keyType and every value of valueType.</summary>
        public virtual bool conforms(PlainType keyType, SequenceType valueType)
        {
            foreach (KeyValuePair pair in keyValuePairs())
            {
                if (!keyType.matches(pair.key) || !valueType.matches(pair.value, null))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The most specific map(K, V) type this map is known to match: K is the primitive type shared
        /// by all keys (else xs:anyAtomicType); V is item()* unless the map is empty.
        /// </summary>
        public virtual ItemType getItemType(TypeHierarchy th)
        {
            if (isEmpty())
            {
                return MapType.ANY_MAP_TYPE;
            }
            ItemType keyType = null;
            foreach (KeyValuePair pair in keyValuePairs())
            {
                ItemType k = pair.key.getItemType().getPrimitiveItemType();
                if (keyType == null)
                {
                    keyType = k;
                }
                else if (!keyType.Equals(k))
                {
                    keyType = BuiltInAtomicType.ANY_ATOMIC;
                    break;
                }
            }
            return new MapType((PlainType)keyType, SequenceType.ANY_SEQUENCE);
        }

        /// <summary>Null: only a labeled wrapper carries a label.</summary>
        public virtual MapItem getLabel() => null;

        public virtual bool isMap() => true;

        public virtual bool isArray() => false;

        public Genre getGenre() => Genre.MAP;

        public virtual FunctionItemType getFunctionItemType() => (FunctionItemType)getItemType(null);

        public virtual StructuredQName getFunctionName() => null;

        public virtual int getArity() => 1;

        public virtual OperandRole[] getOperandRoles() => new OperandRole[] { new OperandRole(0, OperandUsage.ABSORPTION) };

        public virtual XPathContext makeNewContext(XPathContext callingContext, ContextOriginator originator) => callingContext;

        public virtual string getDescription() => "map";

        public virtual bool isTrustedResultType() => false;

        /// <summary>Calling a map as a function looks up its single argument as a key: the empty sequence if absent.</summary>
        public virtual Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item key = arguments[0].head();
            if (!(key is AtomicValue atomicKey) || arguments[0].materialize().getLength() != 1)
            {
                throw new XPathException("The argument to a map used as a function must be a single atomic value", "XPTY0004");
            }
            return get(atomicKey) ?? (Sequence)EmptySequence.INSTANCE;
        }

        public virtual AtomicSequence atomize()
        {
            throw new XPathException("Cannot atomize a map (" + ToString() + ")", "FOTY0013");
        }

        public virtual UnicodeString getUnicodeStringValue()
        {
            throw new UncheckedXPathException("A map has no string value", "FOTY0014");
        }

        private sealed class KeyIterator : AtomicIterator
        {
            private readonly IEnumerator<KeyValuePair> pairs;

            public KeyIterator(IEnumerator<KeyValuePair> pairs)
            {
                this.pairs = pairs;
            }

            public AtomicValue next() => pairs.MoveNext() ? pairs.Current.key : null;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("map{");
            bool first = true;
            foreach (KeyValuePair pair in keyValuePairs())
            {
                sb.Append(first ? "" : ",").Append(Err.depict(pair.key)).Append(':').Append(Err.depictSequence(pair.value));
                first = false;
            }
            return sb.Append('}').ToString();
        }
    }
}
