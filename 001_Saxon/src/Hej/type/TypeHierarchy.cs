namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.type.gnode;

    /// <summary>Reasoning about the relationships between types.</summary>
    public class TypeHierarchy
    {
        protected readonly Configuration config;

        public TypeHierarchy(Configuration config)
        {
            this.config = config;
        }

        /// <summary>The type itself if it is named, else its nearest named ancestor.</summary>
        public static SchemaType getNearestNamedType(SchemaType type)
        {
            // Follows base types until it reaches a named one, so the chain must end in a named
            // type.
            while (type.isAnonymousType())
            {
                type = type.getBaseType();
            }
            return type;
        }

        /// <summary>True if every instance of <paramref name="subtype"/> is an instance of <paramref name="supertype"/>.</summary>
        public bool isSubType(ItemType subtype, ItemType supertype)
        {
            Affinity a = relationship(subtype, supertype);
            return a == Affinity.SAME_TYPE || a == Affinity.SUBSUMED_BY;
        }

        /// <summary>How the set of instances of <paramref name="t1"/> relates to that of <paramref name="t2"/>.</summary>
        public virtual Affinity relationship(ItemType t1, ItemType t2)
        {
            // Numeric types are compared by UType alone, before the identity test, so even two
            // identical numeric types get their answer from uTypeRelationship.
            if (t1 is NumericType || t2 is NumericType)
            {
                return Subsumption.uTypeRelationship(t1.getUType(), t2.getUType());
            }
            if (t1 == t2)
            {
                return Affinity.SAME_TYPE;
            }
            // item() subsumes every other item type; the result is SAME_TYPE only when both sides
            // are item().
            if (t1 is AnyItemType || t2 is AnyItemType)
            {
                return t2 is AnyItemType ? (t1 is AnyItemType ? Affinity.SAME_TYPE : Affinity.SUBSUMED_BY) : Affinity.SUBSUMES;
            }
            // With a choice on the left: it is a subtype if every alternative is within t2, and a
            // supertype if t2 (or each of t2's alternatives) is within t1. It is DISJOINT only if
            // every alternative is disjoint from t2.
            if (alternatives(t1) is IEnumerable<ItemType> alts1)
            {
                bool sub = alts1.All(m => isSubType(m, t2));
                bool sup = (alternatives(t2) ?? new[] { t2 }).All(n => isSubType(n, t1));
                return sub && sup ? Affinity.SAME_TYPE : sub ? Affinity.SUBSUMED_BY : sup ? Affinity.SUBSUMES
                    : alts1.All(m => relationship(m, t2) == Affinity.DISJOINT) ? Affinity.DISJOINT : Affinity.OVERLAPS;
            }
            if (alternatives(t2) is IEnumerable<ItemType> alts2)
            {
                return alternativesRelationship(t1, alts2);
            }
            // Enumeration types are tested before the atomic case so they get the rules in
            // enumRelationship.
            if (t1 is SingletonEnumType || t2 is SingletonEnumType)
            {
                return enumRelationship(t1, t2);
            }
            if (t1 is AtomicType a1 && t2 is AtomicType a2)
            {
                return Subsumption.schemaTypeRelationship(a1, a2);
            }
            if (t1 is XNodeType n1 && t2 is XNodeType n2)
            {
                // If the node kinds cannot meet, names and content do not matter.
                Affinity kinds = Subsumption.uTypeRelationship(n1.getUType(), n2.getUType());
                if (kinds == Affinity.DISJOINT)
                {
                    return kinds;
                }
                Affinity content = Subsumption.computeContentRelationship(n1, n2);
                // Nillability counts only when element nodes are involved. The nillable side also
                // admits nilled elements, so it leans towards SUBSUMES.
                if (n1.isNillable() != n2.isNillable() && n1.getUType().union(n2.getUType()).overlaps(UType.ELEMENT))
                {
                    content = Subsumption.combine(content, n1.isNillable() ? Affinity.SUBSUMES : Affinity.SUBSUMED_BY);
                }
                // The overall answer combines the kind, name and content relationships.
                return Subsumption.combine(kinds, Subsumption.nameRelationship(n1.getAllowedNodeNames(), n2.getAllowedNodeNames()), content);
            }
            UType u1 = t1.getUType(), u2 = t2.getUType();
            // Fallback: types whose UTypes do not overlap share no instances.
            if (!u1.overlaps(u2))
            {
                return Affinity.DISJOINT;
            }
            if (t1 is AnyGNodeType || t2 is AnyGNodeType)
            {
                // The any-node type subsumes the other only when its UType covers the other's;
                // otherwise the result is OVERLAPS.
                return t2 is AnyGNodeType ? (u2.subsumes(u1) ? Affinity.SUBSUMED_BY : Affinity.OVERLAPS) : u1.subsumes(u2) ? Affinity.SUBSUMES : Affinity.OVERLAPS;
            }
            return Affinity.OVERLAPS;
        }

        private static IEnumerable<ItemType> alternatives(ItemType t) => t is ChoiceType c ? c.getAlternatives() : null;

        /// <summary>A type relates to a set of alternatives as the union of its relationships to each.</summary>
        private Affinity alternativesRelationship(ItemType t1, IEnumerable<ItemType> alts)
        {
            // sub holds if t1 fits within at least one alternative, and sup only if t1 contains
            // all of them. An empty set of alternatives therefore yields SUBSUMES.
            bool sub = false, sup = true, disjoint = true;
            foreach (ItemType m in alts)
            {
                Affinity a = relationship(t1, m);
                sub |= a == Affinity.SAME_TYPE || a == Affinity.SUBSUMED_BY;
                sup &= a == Affinity.SAME_TYPE || a == Affinity.SUBSUMES;
                disjoint &= a == Affinity.DISJOINT;
            }
            return sub && sup ? Affinity.SAME_TYPE : sub ? Affinity.SUBSUMED_BY : sup ? Affinity.SUBSUMES : disjoint ? Affinity.DISJOINT : Affinity.OVERLAPS;
        }

        /// <summary>A singleton enumeration type holds one xs:string value.</summary>
        private Affinity enumRelationship(ItemType t1, ItemType t2)
        {
            if (t1 is SingletonEnumType && t2 is SingletonEnumType)
            {
                // Each type holds one value, so two different ones share nothing.
                return t1.Equals(t2) ? Affinity.SAME_TYPE : Affinity.DISJOINT;
            }
            if (t2 is SingletonEnumType)
            {
                // Swaps the arguments so the enumeration is on the left, then inverts the answer.
                return Subsumption.inverseRelationship(enumRelationship(t2, t1));
            }
            // The single value is an xs:string. If xs:string fits within t2 so does the
            // enumeration; if xs:string is disjoint from t2 so is it; anything else gives
            // OVERLAPS.
            Affinity a = relationship(BuiltInAtomicType.STRING, t2);
            return a == Affinity.SAME_TYPE || a == Affinity.SUBSUMED_BY ? Affinity.SUBSUMED_BY : a == Affinity.DISJOINT ? a : Affinity.OVERLAPS;
        }
    }
}
