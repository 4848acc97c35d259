namespace Saxon.Hej.type
{
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type.gnode;

    /// <summary>The rules relating the sets of instances of two types: kinds of node, node names, and type annotations.</summary>
    public static class Subsumption
    {
        /// <summary>The relationship seen from the other side: SUBSUMES and SUBSUMED_BY swap.</summary>
        public static Affinity inverseRelationship(Affinity a)
        {
            return a == Affinity.SUBSUMES ? Affinity.SUBSUMED_BY : a == Affinity.SUBSUMED_BY ? Affinity.SUBSUMES : a;
        }

        /// <summary>
        /// Relates the sets of nodes whose type annotation is one schema type or derived from it. Derivation
        /// forms a tree, so two types neither derived from the other have no common subtype, unless a union
        /// type (whose members count as derived from it) is involved.
        /// </summary>
        public static Affinity schemaTypeRelationship(SchemaType s1, SchemaType s2)
        {
            if (s1.isSameType(s2))
            {
                return Affinity.SAME_TYPE;
            }
            if (derivesFrom(s1, s2))
            {
                return Affinity.SUBSUMED_BY;
            }
            if (derivesFrom(s2, s1))
            {
                return Affinity.SUBSUMES;
            }
            return isUnion(s1) || isUnion(s2) ? Affinity.OVERLAPS : Affinity.DISJOINT;
        }

        private static bool derivesFrom(SchemaType sub, SchemaType super)
        {
            for (SchemaType t = sub.getBaseType(); t != null; t = t.getBaseType())
            {
                if (t.isSameType(super))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool isUnion(SchemaType t) => t is SimpleType st && st.isUnionType();

        /// <summary>
        /// Relates the contents allowed by two node types: their type annotations, or for two document-node
        /// tests, the element tests they contain (only the same test is known to be the same; others overlap).
        /// </summary>
        public static Affinity computeContentRelationship(XNodeType t1, XNodeType t2)
        {
            bool d1 = t1 is DocumentNodeType, d2 = t2 is DocumentNodeType;
            if (d1 || d2)
            {
                return d1 && d2 ? (t1 == t2 ? Affinity.SAME_TYPE : Affinity.OVERLAPS) : d1 ? Affinity.SUBSUMED_BY : Affinity.SUBSUMES;
            }
            return schemaTypeRelationship(t1.getContentType(), t2.getContentType());
        }

        /// <summary>Relates the sets of names allowed by two name tests.</summary>
        public static Affinity nameRelationship(QNameTest n1, QNameTest n2)
        {
            if (n1.Equals(n2))
            {
                return Affinity.SAME_TYPE;
            }
            if (n1 is AnyQNameTest)
            {
                return Affinity.SUBSUMES;
            }
            if (n2 is AnyQNameTest)
            {
                return Affinity.SUBSUMED_BY;
            }
            if (n2 is SpecificQNameTest s2)
            {
                return n1 is SpecificQNameTest ? Affinity.DISJOINT : n1.matches(s2.getQName()) ? Affinity.SUBSUMES : Affinity.DISJOINT;
            }
            if (n1 is SpecificQNameTest s1)
            {
                return n2.matches(s1.getQName()) ? Affinity.SUBSUMED_BY : Affinity.DISJOINT;
            }
            return Affinity.OVERLAPS;
        }

        /// <summary>Relates two sets of primitive item kinds.</summary>
        public static Affinity uTypeRelationship(UType u1, UType u2)
        {
            return u1.Equals(u2) ? Affinity.SAME_TYPE : u2.subsumes(u1) ? Affinity.SUBSUMED_BY : u1.subsumes(u2) ? Affinity.SUBSUMES
                : u1.overlaps(u2) ? Affinity.OVERLAPS : Affinity.DISJOINT;
        }

        /// <summary>
        /// The relationship of two types constrained independently on several aspects: disjoint if any aspect is,
        /// the same if all are, else subsuming or subsumed only if every aspect agrees.
        /// </summary>
        public static Affinity combine(params Affinity[] aspects)
        {
            bool sub = true, sup = true;
            foreach (Affinity a in aspects)
            {
                if (a == Affinity.DISJOINT)
                {
                    return Affinity.DISJOINT;
                }
                sub &= a == Affinity.SAME_TYPE || a == Affinity.SUBSUMED_BY;
                sup &= a == Affinity.SAME_TYPE || a == Affinity.SUBSUMES;
            }
            return sub && sup ? Affinity.SAME_TYPE : sub ? Affinity.SUBSUMED_BY : sup ? Affinity.SUBSUMES : Affinity.OVERLAPS;
        }
    }
}
