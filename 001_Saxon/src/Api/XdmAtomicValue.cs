namespace Saxon.Api
{
    using System;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// An atomic value. Two atomic values are equal when they are the same map key in XPath
    /// (op:same-key): numbers compare by value across numeric types, NaN equals NaN, strings by code points.
    /// </summary>
    [Serializable]
    public sealed class XdmAtomicValue : XdmItem
    {
        internal XdmAtomicValue(AtomicValue value) : base(value) { }

        /// <summary>An xs:string.</summary>
        public XdmAtomicValue(string str) : base(StringValue.makeStringValue(str)) { }

        /// <summary>An xs:integer.</summary>
        public XdmAtomicValue(long i) : base(Int64Value.makeIntegerValue(i)) { }

        /// <summary>An xs:decimal.</summary>
        public XdmAtomicValue(decimal d) : base(new BigDecimalValue(d)) { }

        /// <summary>An xs:double.</summary>
        public XdmAtomicValue(double d) : base(new DoubleValue(d)) { }

        /// <summary>An xs:boolean.</summary>
        public XdmAtomicValue(bool b) : base(BooleanValue.get(b)) { }

        /// <summary>An xs:anyURI.</summary>
        public XdmAtomicValue(Uri u) : base(new AnyURIValue(u.ToString())) { }

        /// <summary>A value of a built-in atomic type (named in the XML Schema namespace) from its lexical form, for example "5" as xs:untypedAtomic.</summary>
        /// <exception cref="ArgumentException">if the type is not a built-in atomic type</exception>
        public XdmAtomicValue(string lexicalForm, QName type) : base(FromLexical(lexicalForm, type)) { }

        private static AtomicValue FromLexical(string lexicalForm, QName type)
        {
            if (type.Uri == Saxon.Hej.lib.NamespaceConstant.SCHEMA
                && Saxon.Hej.type.BuiltInType.getSchemaTypeByLocalName(type.LocalName) is Saxon.Hej.type.BuiltInAtomicType t)
            {
                return t.getStringConverter(Saxon.Hej.type.ConversionRules.DEFAULT).convertString(Saxon.Hej.str.StringView.of(lexicalForm)).asAtomic();
            }
            throw new ArgumentException("Not a built-in atomic type: " + type.ClarkName);
        }

        /// <summary>An xs:QName.</summary>
        public XdmAtomicValue(QName q) : base(new QNameValue(q.GetStructuredQName(), Saxon.Hej.type.BuiltInAtomicType.QNAME)) { }

        /// <summary>
        /// Make an atomic value from a .NET value: string, long, int, decimal, double, float, bool, Uri or QName
        /// (float and int become xs:float and xs:integer).
        /// </summary>
        /// <exception cref="ArgumentException">for a value of any other type</exception>
        public static XdmAtomicValue MakeAtomicValue(object value)
        {
            switch (value)
            {
                case string s: return new XdmAtomicValue(s);
                case long l: return new XdmAtomicValue(l);
                case int i: return new XdmAtomicValue((long)i);
                case decimal m: return new XdmAtomicValue(m);
                case double d: return new XdmAtomicValue(d);
                case float f: return new XdmAtomicValue(new FloatValue(f));
                case bool b: return new XdmAtomicValue(b);
                case Uri u: return new XdmAtomicValue(u);
                case QName q: return new XdmAtomicValue(q);
                default: throw new ArgumentException("No atomic value can be made from a " + (value == null ? "null" : value.GetType().Name));
            }
        }

        /// <summary>The name of the primitive type of the value, for example xs:integer for an xs:short.</summary>
        public QName GetPrimitiveTypeName() => new QName(((AtomicValue)value).getPrimitiveType().getTypeName());

        public override string ToString() => ((AtomicValue)value).getStringValue();

        public override bool Equals(object other) =>
            other is XdmAtomicValue a && ((AtomicValue)value).asMapKey(31).Equals(((AtomicValue)a.value).asMapKey(31));

        public override int GetHashCode() => ((AtomicValue)value).asMapKey(31).GetHashCode();
    }
}
