namespace Saxon.Hej.type
{
    using System.Text;
    using Saxon.Hej.type.gnode;

    /// <summary>
    /// A set of primitive item kinds (node kinds, primitive atomic types, functions, maps, arrays),
    /// held as bits: a coarse description of an item type used for quick type reasoning.
    /// </summary>
    public sealed class UType
    {
        private static readonly string[] kindNames = {
            "document-node()", "element()", "attribute()", "text()", "comment()", "processing-instruction()",
            "namespace-node()", "function(*)", "map(*)", "array(*)", "xs:string", "xs:boolean", "xs:decimal",
            "xs:float", "xs:double", "xs:duration", "xs:dateTime", "xs:time", "xs:date", "xs:gYearMonth",
            "xs:gYear", "xs:gMonthDay", "xs:gDay", "xs:gMonth", "xs:hexBinary", "xs:base64Binary", "xs:anyURI",
            "xs:QName", "xs:NOTATION", "xs:untypedAtomic", "jnode()", "external"
        };

        public static readonly UType VOID = new UType(0);
        public static readonly UType DOCUMENT = bit(0);
        public static readonly UType ELEMENT = bit(1);
        public static readonly UType ATTRIBUTE = bit(2);
        public static readonly UType TEXT = bit(3);
        public static readonly UType COMMENT = bit(4);
        public static readonly UType PI = bit(5);
        public static readonly UType NAMESPACE = bit(6);
        public static readonly UType FUNCTION = bit(7);
        public static readonly UType MAP = bit(8);
        public static readonly UType ARRAY = bit(9);
        public static readonly UType STRING = bit(10);
        public static readonly UType BOOLEAN = bit(11);
        public static readonly UType DECIMAL = bit(12);
        public static readonly UType FLOAT = bit(13);
        public static readonly UType DOUBLE = bit(14);
        public static readonly UType DURATION = bit(15);
        public static readonly UType DATE_TIME = bit(16);
        public static readonly UType TIME = bit(17);
        public static readonly UType DATE = bit(18);
        public static readonly UType G_YEAR_MONTH = bit(19);
        public static readonly UType G_YEAR = bit(20);
        public static readonly UType G_MONTH_DAY = bit(21);
        public static readonly UType G_DAY = bit(22);
        public static readonly UType G_MONTH = bit(23);
        public static readonly UType HEX_BINARY = bit(24);
        public static readonly UType BASE64_BINARY = bit(25);
        public static readonly UType ANY_URI = bit(26);
        public static readonly UType QNAME = bit(27);
        public static readonly UType NOTATION = bit(28);
        public static readonly UType UNTYPED_ATOMIC = bit(29);
        public static readonly UType JNODE = bit(30);
        public static readonly UType EXTENSION = bit(31);

        /// <summary>Nodes of the XML data model.</summary>
        public static readonly UType XNODE = new UType(0x7f);
        /// <summary>Node kinds that can have children.</summary>
        public static readonly UType PARENT_NODE_KINDS = DOCUMENT.union(ELEMENT);
        public static readonly UType NUMERIC = DECIMAL.union(FLOAT).union(DOUBLE);
        /// <summary>Types whose values compare as strings: xs:string, xs:anyURI and xs:untypedAtomic.</summary>
        public static readonly UType STRING_LIKE = STRING.union(ANY_URI).union(UNTYPED_ATOMIC);
        public static readonly UType ANY_ATOMIC = new UType(0x3ffffc00);
        public static readonly UType FUNCTION_ITEMS = FUNCTION.union(MAP).union(ARRAY);
        public static readonly UType ANY = new UType(-1);

        private readonly int bits;

        private UType(int bits)
        {
            this.bits = bits;
        }

        private static UType bit(int n) => new UType(1 << n);

        public UType union(UType other) => new UType(bits | other.bits);

        public UType intersection(UType other) => new UType(bits & other.bits);

        public UType except(UType other) => new UType(bits & ~other.bits);

        /// <summary>True if every kind in the other set is in this one.</summary>
        public bool subsumes(UType other) => (other.bits & ~bits) == 0;

        /// <summary>True if the two sets have a kind in common.</summary>
        public bool overlaps(UType other) => (bits & other.bits) != 0;

        /// <summary>
        /// True if a general comparison (=, &lt;, ...) between single values of these kinds is allowed:
        /// untyped atomic values compare with anything, numerics with numerics, strings and URIs with
        /// each other, any other kind only with itself.
        /// </summary>
        public static bool isGenerallyComparable(UType t1, UType t2)
        {
            if (t1.Equals(UNTYPED_ATOMIC) || t2.Equals(UNTYPED_ATOMIC))
            {
                return true;
            }
            return comparable(t1, t2);
        }

        /// <summary>
        /// True if some value of a kind in t1 might be comparable with some value of a kind in t2 by a
        /// value comparison; if ordered, only the kinds that have an ordering count.
        /// </summary>
        public static bool isPossiblyComparable(UType t1, UType t2, bool ordered)
        {
            if (ordered)
            {
                UType unordered = G_YEAR_MONTH.union(G_YEAR).union(G_MONTH_DAY).union(G_DAY).union(G_MONTH)
                    .union(QNAME).union(NOTATION);
                t1 = t1.except(unordered);
                t2 = t2.except(unordered);
            }
            if (t1.overlaps(t2))
            {
                return true;
            }
            return (t1.overlaps(NUMERIC) && t2.overlaps(NUMERIC)) || (t1.overlaps(STRING_LIKE) && t2.overlaps(STRING_LIKE));
        }

        private static bool comparable(UType t1, UType t2)
        {
            if (t1.Equals(t2))
            {
                return true;
            }
            return (NUMERIC.subsumes(t1) && NUMERIC.subsumes(t2)) || (STRING_LIKE.subsumes(t1) && STRING_LIKE.subsumes(t2));
        }

        /// <summary>
        /// The most specific item type here that covers the kinds: a node kind test or node(), a
        /// primitive atomic type or xs:anyAtomicType, the empty type for no kinds, and item()
        /// otherwise (functions, maps, arrays, mixtures).
        /// </summary>
        public ItemType toItemType()
        {
            if (bits == 0)
            {
                return ErrorType.getInstance();
            }
            if (XNODE.subsumes(this))
            {
                foreach (int kind in new[] { Type.DOCUMENT, Type.ELEMENT, Type.ATTRIBUTE, Type.TEXT, Type.COMMENT, Type.PROCESSING_INSTRUCTION, Type.NAMESPACE })
                {
                    if (NodeKindType.of(kind).getUType().Equals(this))
                    {
                        return NodeKindType.of(kind);
                    }
                }
                return AnyXNodeType.getInstance();
            }
            if (ANY_ATOMIC.subsumes(this))
            {
                foreach (BuiltInAtomicType t in new[] {
                    BuiltInAtomicType.STRING, BuiltInAtomicType.BOOLEAN, BuiltInAtomicType.DECIMAL, BuiltInAtomicType.FLOAT, BuiltInAtomicType.DOUBLE,
                    BuiltInAtomicType.DURATION, BuiltInAtomicType.DATE_TIME, BuiltInAtomicType.TIME, BuiltInAtomicType.DATE,
                    BuiltInAtomicType.G_YEAR_MONTH, BuiltInAtomicType.G_YEAR, BuiltInAtomicType.G_MONTH_DAY, BuiltInAtomicType.G_DAY,
                    BuiltInAtomicType.G_MONTH, BuiltInAtomicType.HEX_BINARY, BuiltInAtomicType.BASE64_BINARY, BuiltInAtomicType.ANY_URI,
                    BuiltInAtomicType.QNAME, BuiltInAtomicType.NOTATION, BuiltInAtomicType.UNTYPED_ATOMIC })
                {
                    if (t.getUType().Equals(this))
                    {
                        return t;
                    }
                }
                return BuiltInAtomicType.ANY_ATOMIC;
            }
            return AnyItemType.getInstance();
        }

        public override bool Equals(object obj) => obj is UType other && other.bits == bits;

        public override int GetHashCode() => bits;

        public override string ToString()
        {
            if (bits == 0)
            {
                return "void";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 32; i++)
            {
                if ((bits & (1 << i)) != 0)
                {
                    sb.Append(sb.Length == 0 ? "" : "|").Append(kindNames[i]);
                }
            }
            return sb.ToString();
        }
    }
}
