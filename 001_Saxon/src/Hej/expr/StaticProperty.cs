namespace Saxon.Hej.expr
{
    /// <summary>
    /// Bit flags describing what an expression is statically known to do: its cardinality, what
    /// parts of the dynamic context it depends on, and special properties of the nodes it returns.
    /// All three groups share one int, so their bits do not overlap.
    /// </summary>
    public static class StaticProperty
    {
        public const int DEPENDS_ON_CURRENT_ITEM = 1;
        public const int DEPENDS_ON_CONTEXT_ITEM = 1 << 1;
        public const int DEPENDS_ON_POSITION = 1 << 2;
        public const int DEPENDS_ON_LAST = 1 << 3;
        public const int DEPENDS_ON_CONTEXT_DOCUMENT = 1 << 4;
        public const int DEPENDS_ON_CURRENT_GROUP = 1 << 5;
        public const int DEPENDS_ON_REGEX_GROUP = 1 << 6;
        public const int DEPENDS_ON_LOCAL_VARIABLES = 1 << 7;
        public const int DEPENDS_ON_USER_FUNCTIONS = 1 << 8;
        public const int DEPENDS_ON_ASSIGNABLE_GLOBALS = 1 << 9;
        public const int DEPENDS_ON_RUNTIME_ENVIRONMENT = 1 << 10;
        public const int DEPENDS_ON_STATIC_CONTEXT = 1 << 11;

        public const int DEPENDS_ON_XSLT_CONTEXT = DEPENDS_ON_CURRENT_ITEM | DEPENDS_ON_CURRENT_GROUP
            | DEPENDS_ON_REGEX_GROUP | DEPENDS_ON_ASSIGNABLE_GLOBALS;

        /// <summary>Depends on the focus: context item, position, size or context document.</summary>
        public const int DEPENDS_ON_FOCUS = DEPENDS_ON_CONTEXT_ITEM | DEPENDS_ON_POSITION
            | DEPENDS_ON_LAST | DEPENDS_ON_CONTEXT_DOCUMENT;

        /// <summary>Depends on the focus other than through the context document.</summary>
        public const int DEPENDS_ON_NON_DOCUMENT_FOCUS = DEPENDS_ON_CONTEXT_ITEM | DEPENDS_ON_POSITION | DEPENDS_ON_LAST;

        public const int DEPENDENCY_MASK = DEPENDS_ON_CURRENT_ITEM | DEPENDS_ON_CONTEXT_ITEM | DEPENDS_ON_POSITION
            | DEPENDS_ON_LAST | DEPENDS_ON_CONTEXT_DOCUMENT | DEPENDS_ON_CURRENT_GROUP | DEPENDS_ON_REGEX_GROUP
            | DEPENDS_ON_LOCAL_VARIABLES | DEPENDS_ON_USER_FUNCTIONS | DEPENDS_ON_ASSIGNABLE_GLOBALS
            | DEPENDS_ON_RUNTIME_ENVIRONMENT | DEPENDS_ON_STATIC_CONTEXT;

        public const int ALLOWS_ZERO = 1 << 13;
        public const int ALLOWS_ONE = 1 << 14;
        public const int ALLOWS_MANY = 1 << 15;
        public const int CARDINALITY_MASK = ALLOWS_ZERO | ALLOWS_ONE | ALLOWS_MANY;
        public const int ALLOWS_ONE_OR_MORE = ALLOWS_ONE | ALLOWS_MANY;
        public const int ALLOWS_ZERO_OR_MORE = ALLOWS_ZERO | ALLOWS_ONE | ALLOWS_MANY;
        public const int ALLOWS_ZERO_OR_ONE = ALLOWS_ZERO | ALLOWS_ONE;
        public const int EXACTLY_ONE = ALLOWS_ONE;
        public const int EMPTY = ALLOWS_ZERO;

        /// <summary>All nodes returned are in the same document as the context node.</summary>
        public const int CONTEXT_DOCUMENT_NODESET = 1 << 16;
        /// <summary>Nodes are returned in document order without duplicates.</summary>
        public const int ORDERED_NODESET = 1 << 17;
        /// <summary>Nodes are returned in reverse document order without duplicates.</summary>
        public const int REVERSE_DOCUMENT_ORDER = 1 << 18;
        /// <summary>No node returned is an ancestor of another.</summary>
        public const int PEER_NODESET = 1 << 19;
        /// <summary>All nodes returned are descendants (or self) of the context node.</summary>
        public const int SUBTREE_NODESET = 1 << 20;
        /// <summary>All nodes returned are attributes or namespaces of one element.</summary>
        public const int ATTRIBUTE_NS_NODESET = 1 << 21;
        /// <summary>Every evaluation creates new nodes, so two evaluations are never identical.</summary>
        public const int ALL_NODES_NEWLY_CREATED = 1 << 22;
        /// <summary>No node returned is newly created.</summary>
        public const int NO_NODES_NEWLY_CREATED = 1 << 23;
        /// <summary>All nodes returned are in a single document.</summary>
        public const int SINGLE_DOCUMENT_NODESET = 1 << 24;
        /// <summary>Evaluation has effects beyond its result, so it may be neither moved nor skipped.</summary>
        public const int HAS_SIDE_EFFECTS = 1 << 25;
        /// <summary>No atomic value returned is xs:untypedAtomic.</summary>
        public const int NOT_UNTYPED_ATOMIC = 1 << 26;
        /// <summary>All nodes returned are untyped (element untyped, attributes untypedAtomic).</summary>
        public const int ALL_NODES_UNTYPED = 1 << 27;

        public const int NODESET_PROPERTIES = CONTEXT_DOCUMENT_NODESET | ORDERED_NODESET | REVERSE_DOCUMENT_ORDER
            | PEER_NODESET | SUBTREE_NODESET | ATTRIBUTE_NS_NODESET | SINGLE_DOCUMENT_NODESET
            | NO_NODES_NEWLY_CREATED | ALL_NODES_UNTYPED;

        public const int SPECIAL_PROPERTY_MASK = NODESET_PROPERTIES | ALL_NODES_NEWLY_CREATED | HAS_SIDE_EFFECTS
            | NOT_UNTYPED_ATOMIC;
    }
}
