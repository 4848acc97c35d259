namespace Saxon.Hej.type.gnode
{
    using System.Linq;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type;

    /// <summary>
    /// A test for nodes of one kind by name and, optionally, by type annotation: a name test such as
    /// <c>x</c>, <c>@*:x</c> or <c>element(x|y)</c>, or a typed test such as <c>element(x, xs:int?)</c>.
    /// </summary>
    public class NamedXNodeType : XNodeType, NamedXNodePredicate
    {
        private readonly int nodeKind;
        private readonly QNameTest qNameTest;
        private readonly SchemaType contentType;
        private readonly bool nillable;

        /// <summary>
        /// A test on kind, name and type annotation. The type annotation must be the content type or
        /// derived from it; nilled elements match only if nillable. A name test for a single name
        /// that has no fingerprint is given one from the configuration's name pool.
        /// </summary>
        public NamedXNodeType(int nodeKind, QNameTest qNameTest, SchemaType contentType, bool nillable, Configuration config)
        {
            this.nodeKind = nodeKind;
            this.qNameTest = qNameTest is SpecificQNameTest s && s.getFingerprint() == -1 && config != null
                ? new SpecificQNameTest(s.getQName(), config.getNamePool())
                : qNameTest;
            this.contentType = contentType;
            this.nillable = nillable;
        }

        /// <summary>A test on kind and name only.</summary>
        public NamedXNodeType(int nodeKind, QNameTest qNameTest, Configuration config)
            : this(nodeKind, qNameTest, NodeKindType.of(nodeKind).getContentType(), true, config)
        {
        }

        /// <summary>A test for nodes of a kind with a given expanded name.</summary>
        public static NamedXNodeType make(int nodeKind, NamespaceUri uri, string localName, Configuration config) =>
            new NamedXNodeType(nodeKind, new SpecificQNameTest(new StructuredQName("", uri, localName), config.getNamePool()), config);

        /// <summary>A test for nodes of a kind with the name that has a given fingerprint in the configuration's name pool.</summary>
        public static NamedXNodeType make(int nodeKind, int fingerprint, Configuration config) =>
            new NamedXNodeType(nodeKind, new SpecificQNameTest(config.getNamePool(), fingerprint), config);

        public int getNodeKind() => nodeKind;

        public override QNameTest getQNameTest() => qNameTest;

        public override QNameTest getAllowedNodeNames() => qNameTest;

        public override SchemaType getContentType() => contentType;

        public override bool isNillable() => nillable;

        public override bool Equals(object obj) => obj is NamedXNodeType t && t.nodeKind == nodeKind && t.qNameTest.Equals(qNameTest)
            && ReferenceEquals(t.contentType, contentType) && t.nillable == nillable;

        public override int GetHashCode() => nodeKind ^ qNameTest.GetHashCode();

        public int getRequiredFingerprint() => qNameTest is SpecificQNameTest s ? s.getFingerprint() : -1;

        public override int getRequiredFingerprint(int kind) => kind == nodeKind ? getRequiredFingerprint() : -1;

        public StructuredQName getMatchingNodeName() => (qNameTest as SpecificQNameTest)?.getQName();

        public bool isFingerprintSufficient() => nillable && !isTyped();

        private bool isTyped() => contentType != AnyType.INSTANCE && contentType != AnySimpleType.INSTANCE;

        public override UType getUType() => NodeKindType.of(nodeKind).getUType();

        public override int getPrimitiveType() => nodeKind;

        public override string getBasicAlphaCode() => NodeKindType.of(nodeKind).getBasicAlphaCode();

        public override bool matches(Item item)
        {
            if (!(item is NodeInfo node) || node.getNodeKind() != nodeKind || !matchesName(node))
            {
                return false;
            }
            if (!nillable && node.isNilled())
            {
                return false;
            }
            return !isTyped() || derivesFrom(node.getSchemaType(), contentType);
        }

        private bool matchesName(NodeInfo node)
        {
            if (qNameTest is SpecificQNameTest s && s.getFingerprint() != -1 && node.hasFingerprint()
                && node.getConfiguration().getNamePool() == s.getNamePool())
            {
                return node.getFingerprint() == s.getFingerprint();
            }
            return qNameTest.matches(node.getQName());
        }

        private static bool derivesFrom(SchemaType actual, SchemaType required)
        {
            for (SchemaType t = actual; t != null; t = t.getBaseType())
            {
                if (t == required || t.isSameType(required))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 0.25 for a single name with a type, 0 for a single name or a wildcard with a type,
        /// -0.25 for a local-name or namespace wildcard, -0.5 for any name.
        /// </summary>
        public override double getDefaultPriority()
        {
            if (isTyped())
            {
                return qNameTest is AnyQNameTest ? 0 : 0.25;
            }
            return namePriority(qNameTest);
        }

        private static double namePriority(QNameTest test)
        {
            switch (test)
            {
                case SpecificQNameTest _: return 0;
                case AnyQNameTest _: return -0.5;
                case UnionQNameTest u: return u.getTests().Count == 0 ? 0 : u.getTests().Max(namePriority);
                default: return -0.25;
            }
        }

        public override string ToString()
        {
            string type = isTyped() ? ", " + contentType.getEQName() + (nillable ? "?" : "") : "";
            return NodeKindType.describe(nodeKind) + "(" + qNameTest + type + ")";
        }
    }
}
