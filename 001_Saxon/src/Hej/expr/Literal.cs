namespace Saxon.Hej.expr
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>An expression whose value is a constant sequence, known at compile time.</summary>
    public class Literal : Expression
    {
        public override string getStreamerName() => "Literal";

        private readonly GroundedValue value;

        protected Literal(GroundedValue value)
        {
            this.value = value.reduce();
        }

        /// <summary>A literal holding the given value (a StringLiteral for a string value).</summary>
        public static Literal makeLiteral(GroundedValue value)
        {
            value = value.reduce();
            if (value is StringValue s)
            {
                return new StringLiteral(s);
            }
            return new Literal(value);
        }

        /// <summary>A literal holding the given value, at the location of the expression it replaces.</summary>
        public static Literal makeLiteral(GroundedValue value, Expression origin)
        {
            Literal lit = makeLiteral(value);
            ExpressionTool.copyLocationInfo(origin, lit);
            return lit;
        }

        public static Literal makeEmptySequence() => new Literal(EmptySequence.INSTANCE);

        public GroundedValue getGroundedValue() => value;

        public override string getExpressionName() => "literal";

        /// <summary>Export the value: one atomic value as its own element, anything else as a sequence of them.</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            if (value is AtomicValue av && !(value is FunctionItem))
            {
                exportAtomicValue(av, @out);
                return;
            }
            @out.startElement("literal", this);
            @out.emitAttribute("count", value.getLength().ToString());
            foreach (Item item in value.asIterable())
            {
                if (item is AtomicValue a)
                {
                    exportAtomicValue(a, @out);
                }
                else if (item is instruct.UserFunction uf && uf.getFunctionName() != null)
                {
                    @out.startElement("ufRef");
                    @out.emitAttribute("name", uf.getFunctionName());
                    @out.emitAttribute("arity", uf.getArity().ToString());
                    @out.endElement();
                }
                else if (item is functions.SystemFunction sf)
                {
                    sf.export(@out);
                }
                else if (item is FunctionItem f && (f.isMap() || f.isArray()))
                {
                    f.export(@out);
                }
                else
                {
                    throw new UncheckedXPathException(new XPathException("Cannot export a literal holding " + Err.depictSequence(value)));
                }
            }
            @out.endElement();
        }

        /// <summary>Export an atomic value as an element "atomic" with its value and type (string values as "str").</summary>
        public static void exportAtomicValue(AtomicValue value, Saxon.Hej.trace.ExpressionPresenter @out)
        {
            if (value is StringValue && value.getItemType() == BuiltInAtomicType.STRING)
            {
                @out.startElement("str");
                @out.emitAttribute("val", value.getStringValue());
            }
            else
            {
                @out.startElement("atomic");
                @out.emitAttribute("val", value.getStringValue());
                @out.emitAttribute("type", value.getItemType().getEQName());
            }
            @out.endElement();
        }

        /// <summary>
        /// The most specific item type known for the value: the type of a single atomic value, or of
        /// several atomic values of one type; xs:anyAtomicType for mixed atomic values; item() otherwise.
        /// </summary>
        public override ItemType getItemType()
        {
            if (value.getLength() == 0)
            {
                return ErrorType.getInstance();
            }
            AtomicType common = null;
            foreach (Item item in value.asIterable())
            {
                if (!(item is AtomicValue av))
                {
                    return AnyItemType.getInstance();
                }
                AtomicType t = av.getItemType();
                if (common == null)
                {
                    common = t;
                }
                else if (!ReferenceEquals(common, t))
                {
                    common = BuiltInAtomicType.ANY_ATOMIC;
                }
            }
            return common;
        }

        protected internal override int computeCardinality()
        {
            switch (value.getLength())
            {
                case 0:
                    return StaticProperty.EMPTY;
                case 1:
                    return StaticProperty.EXACTLY_ONE;
                default:
                    return StaticProperty.ALLOWS_ONE_OR_MORE;
            }
        }

        protected internal override int computeSpecialProperties() => StaticProperty.NO_NODES_NEWLY_CREATED;

        public override int getImplementationMethod() => EVALUATE_METHOD | ITERATE_METHOD | PROCESS_METHOD;

        public override bool isVacuousExpression() => value.getLength() == 0;

        public override Item evaluateItem(XPathContext context) => value.head();

        public override SequenceIterator iterate(XPathContext context) => value.iterate();

        /// <summary>The value, which needs no context.</summary>
        public SequenceIterator iterate() => value.iterate();

        public override bool effectiveBooleanValue(XPathContext context) => value.effectiveBooleanValue();

        public override UnicodeString evaluateAsString(XPathContext context)
        {
            Item item = value.head();
            return item == null ? EmptyUnicodeString.getInstance() : item.getUnicodeStringValue();
        }

        public override void process(Outputter output, XPathContext context)
        {
            foreach (Item item in value.asIterable())
            {
                output.append(item, getLocation(), ReceiverOption.ALL_NAMESPACES);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Literal l2 = new Literal(value);
            ExpressionTool.copyLocationInfo(this, l2);
            return l2;
        }

        /// <summary>True if the expression is a literal holding a single atomic value.</summary>
        public static bool isAtomic(Expression exp) => exp is Literal lit && lit.value is AtomicValue;

        /// <summary>True if the expression is a literal holding the empty sequence.</summary>
        public static bool isEmptySequence(Expression exp) => exp is Literal lit && lit.value.getLength() == 0;

        /// <summary>True if the expression is a literal whose effective boolean value is defined and equals the given value.</summary>
        public static bool hasEffectiveBooleanValue(Expression exp, bool value)
        {
            if (exp is Literal lit)
            {
                try
                {
                    return value == lit.value.effectiveBooleanValue();
                }
                catch (XPathException)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>Two literals are equal if their items are pairwise identical: atomic values of the same type and equal, other items the same object.</summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Literal other) || value.getLength() != other.value.getLength())
            {
                return false;
            }
            for (int i = 0; i < value.getLength(); i++)
            {
                Item a = value.itemAt(i);
                Item b = other.value.itemAt(i);
                bool same = a is AtomicValue x && b is AtomicValue y
                    ? ReferenceEquals(x.getItemType(), y.getItemType()) && x.Equals(y)
                    : ReferenceEquals(a, b);
                if (!same)
                {
                    return false;
                }
            }
            return true;
        }

        protected internal override int computeHashCode()
        {
            int h = 0x36b9a1f3;
            foreach (Item item in value.asIterable())
            {
                h = h * 31 + (item is AtomicValue ? item.GetHashCode() : global::System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(item));
            }
            return h;
        }

        public override string toShortString() => Err.depictSequence(value);

        public override string ToString() => toShortString();
    }
}
