namespace Saxon.Hej.type
{
    using Saxon.Hej.om;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;

    /// <summary>The node kinds of the data model, as returned by <c>NodeInfo.getNodeKind()</c>.</summary>
    public static class Type
    {
        /// <summary>Any kind of node: used where a node kind is required but not constrained.</summary>
        public const int NODE = 0;
        public const int ELEMENT = 1;
        public const int ATTRIBUTE = 2;
        public const int TEXT = 3;
        public const int PROCESSING_INSTRUCTION = 7;
        public const int COMMENT = 8;
        public const int DOCUMENT = 9;
        public const int NAMESPACE = 13;

        /// <summary>The type item(), matching every item.</summary>
        public static readonly ItemType ITEM_TYPE = AnyItemType.getInstance();

        /// <summary>The type node(), matching every node of the XML data model.</summary>
        public static readonly ItemType XNODE_TYPE = AnyXNodeType.getInstance();

        /// <summary>True if the fingerprint is that of a primitive atomic type (including xs:integer and xs:untypedAtomic).</summary>
        public static bool isPrimitiveAtomicType(int fingerprint)
        {
            BuiltInAtomicType t = BuiltInAtomicType.getSchemaType(fingerprint);
            return t != null && t.isPrimitiveType() && t != BuiltInAtomicType.ANY_ATOMIC;
        }

        /// <summary>True if the first atomic type is the second or derived from it.</summary>
        public static bool isSubType(AtomicType sub, AtomicType super)
        {
            for (SchemaType t = sub; t != null; t = t.getBaseType())
            {
                if (t == super || t.isSameType(super))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The most specific type known to include both types: either type if it includes the other, the
        /// nearest common base of two atomic types, else the type covering the union of their item kinds.
        /// </summary>
        public static ItemType getCommonSuperType(ItemType t1, ItemType t2)
        {
            if (t1.Equals(t2) || t2 is ErrorType)
            {
                return t1;
            }
            if (t1 is ErrorType)
            {
                return t2;
            }
            if (t1 is AtomicType a1 && t2 is AtomicType a2)
            {
                for (SchemaType t = a1; t is AtomicType at; t = t.getBaseType())
                {
                    if (isSubType(a2, at))
                    {
                        return at;
                    }
                }
            }
            return t1.getUType().union(t2.getUType()).toItemType();
        }

        /// <summary>As getCommonSuperType(t1, t2), using the type hierarchy to recognise when one type includes the other.</summary>
        public static ItemType getCommonSuperType(ItemType t1, ItemType t2, TypeHierarchy th)
        {
            Affinity r = th.relationship(t1, t2);
            return r == Affinity.SAME_TYPE || r == Affinity.SUBSUMES ? t1 : r == Affinity.SUBSUMED_BY ? t2 : getCommonSuperType(t1, t2);
        }

        /// <summary>The type of an item as named in error messages: a node kind test, an atomic type name, or a kind of function item.</summary>
        public static string displayTypeName(Item item)
        {
            switch (item)
            {
                case NodeInfo node:
                    return NodeKindType.of(node.getNodeKind()).ToString();
                case AtomicValue value:
                    return value.getItemType().getDisplayName();
                default:
                    switch (item.getGenre())
                    {
                        case Genre.MAP: return "map(*)";
                        case Genre.ARRAY: return "array(*)";
                        case Genre.FUNCTION: return "function(*)";
                        default: return "item()";
                    }
            }
        }
    

        /// <summary>
        /// True if any two values of these primitive types can be compared (with lt and gt as well if
        /// ordered) without a type error: same kind, both numeric, or both string-like.
        /// </summary>
        public static bool isGuaranteedComparable(BuiltInAtomicType t1, BuiltInAtomicType t2, bool ordered)
        {
            if (t1 == BuiltInAtomicType.ANY_ATOMIC || t2 == BuiltInAtomicType.ANY_ATOMIC || (ordered && !(t1.isOrdered(false) && t2.isOrdered(false))))
            {
                return false;
            }
            UType u1 = t1.getUType(), u2 = t2.getUType();
            return u1.Equals(u2) || (UType.NUMERIC.subsumes(u1) && UType.NUMERIC.subsumes(u2))
                || (UType.STRING_LIKE.subsumes(u1) && UType.STRING_LIKE.subsumes(u2));
        }

        /// <summary>
        /// True if some values of these primitive types may be compared by a general comparison:
        /// xs:anyAtomicType may be anything, and xs:untypedAtomic is converted to the other type.
        /// </summary>
        public static bool isGenerallyComparable(BuiltInAtomicType t1, BuiltInAtomicType t2, bool ordered)
        {
            if (t1 == BuiltInAtomicType.ANY_ATOMIC || t2 == BuiltInAtomicType.ANY_ATOMIC)
            {
                return true;
            }
            if (t1 == BuiltInAtomicType.UNTYPED_ATOMIC || t2 == BuiltInAtomicType.UNTYPED_ATOMIC)
            {
                return !ordered || (t1 == BuiltInAtomicType.UNTYPED_ATOMIC ? t2 : t1).isOrdered(true);
            }
            return (!ordered || (t1.isOrdered(true) && t2.isOrdered(true))) && isGuaranteedComparable(t1, t2, false);
        }
    }
}
