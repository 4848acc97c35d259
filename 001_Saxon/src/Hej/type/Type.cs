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
    }
}
