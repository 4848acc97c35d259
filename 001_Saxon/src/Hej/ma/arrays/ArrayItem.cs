namespace Saxon.Hej.ma.arrays
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Saxon.Hej.z;

    /// <summary>
    /// An XDM array: an immutable list of members, each a sequence. Positions passed to the methods
    /// count from zero. An array is also a function of arity one from a position (counting from one)
    /// to the member there. Updates return a new array and leave this one unchanged.
    /// </summary>
    public abstract class ArrayItem : FunctionItem, MapOrArray
    {
        /// <summary>The member at the position (from zero).</summary>
        public abstract GroundedValue get(int index);

        /// <summary>The member at the position (from zero), or null when out of range.</summary>
        public virtual GroundedValue getIfPresent(int index) => index >= 0 && index < arrayLength() ? get(index) : null;

        public abstract ArrayItem put(int index, GroundedValue newValue);

        public abstract int arrayLength();

        public virtual bool isEmpty() => arrayLength() == 0;

        public abstract IEnumerable<GroundedValue> members();

        /// <summary>Export the array (in a literal) as an arrayItem element holding each member as a literal.</summary>
        public void export(trace.ExpressionPresenter @out)
        {
            @out.startElement("arrayItem");
            foreach (GroundedValue member in members())
            {
                expr.Literal.makeLiteral(member).export(@out);
            }
            @out.endElement();
        }

        public abstract ArrayItem append(GroundedValue newMember);

        public abstract ArrayItem concat(ArrayItem other);

        public abstract ArrayItem remove(int index);

        /// <summary>The array without the members at the given positions (from zero).</summary>
        public abstract ArrayItem removeSeveral(IntSet positions);

        /// <summary>The members from start (inclusive) to end (exclusive).</summary>
        public abstract ArrayItem subArray(int start, int end);

        /// <summary>The array with the member inserted before the given position (from zero; the length to append).</summary>
        public abstract ArrayItem insert(int position, GroundedValue member);

        /// <summary>Null: only a labeled wrapper carries a label.</summary>
        public virtual Saxon.Hej.ma.map.MapItem getLabel() => null;

        public virtual bool isMap() => false;

        public virtual bool isArray() => true;

        public Genre getGenre() => Genre.ARRAY;

        public virtual FunctionItemType getFunctionItemType() => ArrayItemType.ANY_ARRAY_TYPE;

        public virtual StructuredQName getFunctionName() => null;

        public virtual int getArity() => 1;

        public virtual OperandRole[] getOperandRoles() => new OperandRole[] { new OperandRole(0, OperandUsage.ABSORPTION) };

        public virtual XPathContext makeNewContext(XPathContext callingContext, ContextOriginator originator) => callingContext;

        public virtual string getDescription() => "array";

        public virtual bool isTrustedResultType() => false;

        /// <summary>Calling an array as a function returns the member at the position given, counting from one.</summary>
        public virtual Sequence call(XPathContext context, Sequence[] arguments)
        {
            if (!(arguments[0].head() is IntegerValue n) || arguments[0].materialize().getLength() != 1)
            {
                throw new XPathException("The argument to an array used as a function must be a single integer", "XPTY0004");
            }
            return get(checkSubscript(n.longValue(), arrayLength()));
        }

        /// <summary>The zero-based index of a position counting from one, or error FOAY0001 if it is out of range.</summary>
        protected static int checkSubscript(long position, int arrayLength)
        {
            if (position < 1 || position > arrayLength)
            {
                throw new UncheckedXPathException(arrayLength == 0
                    ? "Array index (" + position + ") supplied for an empty array"
                    : "Array index (" + position + ") out of range (1 to " + arrayLength + ")", "FOAY0001");
            }
            return (int)position - 1;
        }

        /// <summary>The atomized values of all members, in order.</summary>
        public virtual AtomicSequence atomize()
        {
            List<AtomicValue> values = new List<AtomicValue>();
            foreach (GroundedValue member in members())
            {
                foreach (Item item in member.asIterable())
                {
                    values.AddRange(item.atomize());
                }
            }
            return new AtomicArray(values);
        }

        public virtual UnicodeString getUnicodeStringValue()
        {
            throw new UncheckedXPathException("An array has no string value", "FOTY0014");
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            bool first = true;
            foreach (GroundedValue member in members())
            {
                sb.Append(first ? "" : ",").Append(Err.depictSequence(member));
                first = false;
            }
            return sb.Append(']').ToString();
        }
    }
}
