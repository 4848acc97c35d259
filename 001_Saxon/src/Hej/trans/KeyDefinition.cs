namespace Saxon.Hej.trans
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.lib;
    using Saxon.Hej.pattern;
    using Saxon.Hej.type;

    /// <summary>
    /// One xsl:key declaration: the pattern that the indexed nodes match, the expression (use)
    /// giving each node's key values, and the collation for comparing string keys.
    /// </summary>
    public class KeyDefinition : Actor
    {
        private readonly SymbolicName symbolicName;
        private readonly Pattern match;
        private readonly string collationName;
        private readonly StringCollator collation;
        private BuiltInAtomicType indexedItemType;
        private bool convertUntypedToOther;
        private bool strictComparison;
        private bool composite;
        private bool rangeKey;

        public KeyDefinition(SymbolicName symbolicName, Pattern match, Expression use, string collationName, StringCollator collation)
        {
            this.symbolicName = symbolicName;
            this.match = match;
            body = use;
            this.collationName = collationName;
            this.collation = collation;
        }

        public override SymbolicName getSymbolicName() => symbolicName;

        public Pattern getMatch() => match;

        /// <summary>The expression computing the key values of a node matched.</summary>
        public Expression getUse() => body;

        public string getCollationName() => collationName;

        public StringCollator getCollation() => collation;

        /// <summary>The type of the key values, when the optimizer has made the key (or null).</summary>
        public BuiltInAtomicType getIndexedItemType() => indexedItemType;

        public void setIndexedItemType(BuiltInAtomicType type)
        {
            indexedItemType = type;
        }

        /// <summary>True if untyped key values are to be converted to the type of the value sought (general comparison semantics).</summary>
        public bool isConvertUntypedToOther() => convertUntypedToOther;

        public void setConvertUntypedToOther(bool convert)
        {
            convertUntypedToOther = convert;
        }

        /// <summary>True for a key made from a value comparison (eq): a value sought that cannot be compared with a key value is XPTY0004.</summary>
        public bool isStrictComparison() => strictComparison;

        public void setStrictComparison(bool strict)
        {
            strictComparison = strict;
        }

        /// <summary>True for composite="yes": the whole sequence of values is one key.</summary>
        public bool isComposite() => composite;

        public void setComposite(bool composite)
        {
            this.composite = composite;
        }

        /// <summary>True if the index is kept in key order, so that it can be searched by ranges.</summary>
        public bool isRangeKey() => rangeKey;

        public void setRangeKey(bool range)
        {
            rangeKey = range;
        }
    }
}
