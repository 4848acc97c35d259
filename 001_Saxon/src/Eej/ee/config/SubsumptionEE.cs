/*
 * Works out how two node types relate (same type, subsumes, subsumed by, overlaps, disjoint) when
 * schema element or attribute declarations are involved. computeContentRelationship compares the
 * content of two node tests, first taking a schema-element test's content from the declaration its
 * schema gives for the other test's specific name, then weakening the answer when only one side is
 * nillable. schemaDeclarationAffinity puts the schema-element or schema-attribute operand first,
 * inverting the answer if it swapped, and returns an empty Optional when neither operand is such a
 * test.
 */
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.validate;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using System.Linq;

namespace Saxon.Eej.ee.config
{
    public class SubsumptionEE : TypeHierarchy
    {
        public SubsumptionEE(Configuration config) : base(config)
        {
        }

        public static Affinity computeContentRelationship(XNodeType t1, XNodeType t2)
        {
            if (t1 is DocumentNodeType || t2 is DocumentNodeType)
            {
                return Subsumption.computeContentRelationship(t1, t2);
            }
            SchemaType type1Content = t1.getContentType();
            SchemaType type2Content = t2.getContentType();
            QNameTest name1 = t1.getAllowedNodeNames();
            QNameTest name2 = t2.getAllowedNodeNames();
            try
            {
                // If t1 is a schema-element test and t2 names one element, t1's content is taken
                // from that name's declaration in t1's schema, so both sides describe the same
                // element name; with no such declaration the original content stays.
                if (t1 is SchemaElementType && name2 is SpecificQNameTest)
                {
                    int fingerprint2 = ((SpecificQNameTest)name2).getFingerprint();
                    IElementDecl decl2 = ((SchemaElementType)t1).getSchema().getElementDecl(fingerprint2);
                    if (decl2 != null)
                    {
                        type1Content = decl2.getType();
                    }
                }
            }
            catch (MissingComponentException e)
            {
                // An unresolvable declaration leaves the relation undecided, so OVERLAPS is
                // returned rather than a stronger claim; the block below does the same with the
                // roles swapped.
                return Affinity.OVERLAPS;
            }
            try
            {
                if (t2 is SchemaElementType && name1 is SpecificQNameTest)
                {
                    int fingerprint1 = ((SpecificQNameTest)name1).getFingerprint();
                    IElementDecl decl1 = ((SchemaElementType)t2).getSchema().getElementDecl(fingerprint1);
                    if (decl1 != null)
                    {
                        type2Content = decl1.getType();
                    }
                }
            }
            catch (MissingComponentException e)
            {
                return Affinity.OVERLAPS;
            }
            Affinity affinity = Subsumption.schemaTypeRelationship(type1Content, type2Content);
            bool t1Nillable = t1.isNillable();
            bool t2Nillable = t2.isNillable();
            // A nillable type also admits nilled elements, so it cannot be subsumed by a
            // non-nillable one; OVERLAPS and DISJOINT pass through unchanged.
            if (t1Nillable != t2Nillable)
            {
                switch (affinity)
                {
                    case (Affinity.SUBSUMES):
                        if (t2Nillable)
                        {
                            affinity = Affinity.OVERLAPS;
                        }
                        break;
                    case (Affinity.SUBSUMED_BY):
                        if (t1Nillable)
                        {
                            affinity = Affinity.OVERLAPS;
                        }
                        break;
                    // Equal content with t1 nillable and t2 not: t1 admits all of t2 plus nilled
                    // elements, so SAME_TYPE becomes SUBSUMES; the reverse case gives SUBSUMED_BY.
                    case (Affinity.SAME_TYPE):
                        if (t1Nillable)
                        {
                            affinity = Affinity.SUBSUMES;
                        }
                        else
                        {
                            affinity = Affinity.SUBSUMED_BY;
                        }
                        break;
                }
            }
            return affinity;
        }

        private static Optional<Affinity> optionalAffinity(Affinity affinity)
        {
            return Optional<Affinity>.ofNullable(affinity);
        }

        private static Optional<Affinity> emptyAffinity()
        {
            return Optional<Affinity>.empty();
        }

        /// <summary>
        /// A schema-element operand is checked before a schema-attribute one, so a schema-element
        /// test paired with a schema-attribute test is always settled by the element helper.
        /// </summary>
        public static Optional<Affinity> schemaDeclarationAffinity(ItemType t1, ItemType t2)
        {
            if (t1 is SchemaElementType)
            {
                return getElementTypeAffinity((SchemaElementType)t1, t2);
            }
            // The swapped call meets the schema-element test in its first branch, so the recursion
            // is one level deep; inverting its answer restores the caller's operand order.
            if (t2 is SchemaElementType)
            {
                Optional<Affinity> a = schemaDeclarationAffinity(t2, t1);
                if (!a.isPresent())
                    return SubsumptionEE.emptyAffinity();
                return SubsumptionEE.optionalAffinity(Subsumption.inverseRelationship(a.get()));
            }
            if (t1 is SchemaAttributeType)
            {
                return getAttributeTypeAffinity((SchemaAttributeType)t1, t2);
            }
            if (t2 is SchemaAttributeType)
            {
                Optional<Affinity> a = schemaDeclarationAffinity(t2, t1);
                if (!a.isPresent())
                    return SubsumptionEE.emptyAffinity();
                return SubsumptionEE.optionalAffinity(Subsumption.inverseRelationship(a.get()));
            }

            return SubsumptionEE.emptyAffinity();
        }

        /// <summary>
        /// Two schema-attribute tests count as the same only when they share a schema and name the
        /// same attribute; any other pairing of them is DISJOINT.
        /// </summary>
        private static Optional<Affinity> getAttributeTypeAffinity(SchemaAttributeType t1, ItemType t2)
        {
            SchemaAttributeType attrType1 = t1;
            if (t2 is SchemaAttributeType)
            {
                SchemaAttributeType attrType2 = (SchemaAttributeType)t2;
                if (attrType1.getSchema() != attrType2.getSchema())
                {
                    return SubsumptionEE.optionalAffinity(Affinity.DISJOINT); // for now
                }
                if (!attrType1.getNodeName().Equals(attrType2.getNodeName()))
                {
                    return SubsumptionEE.optionalAffinity(Affinity.DISJOINT);
                }
                return SubsumptionEE.optionalAffinity(Affinity.SAME_TYPE);
            }
            // The bare attribute node-kind type admits every attribute, so it contains the
            // schema-attribute test.
            if (t2 == NodeKindType.ATTRIBUTE)
            {
                return SubsumptionEE.optionalAffinity(Affinity.SUBSUMED_BY);
            }
            // With the name already matching, an equal or narrower declared content than the
            // test's gives SUBSUMED_BY; any other content relation means they share only some
            // attributes.
            if (t2 is NamedXNodeType && ((NamedXNodeType)t2).getNodeKind() == Saxon.Hej.type.Type.ATTRIBUTE
            && ((NamedXNodeType)t2).getQNameTest().matches(attrType1.getNodeName()))
            {
                Affinity a = Subsumption.schemaTypeRelationship(attrType1.getContentType(), ((NamedXNodeType)t2).getContentType());
                // SAME_TYPE or SUBSUMED_BY content here gives SUBSUMED_BY, because the name
                // test already matches.
                if (a == Affinity.SAME_TYPE || a == Affinity.SUBSUMED_BY)
                {
                    return SubsumptionEE.optionalAffinity(Affinity.SUBSUMED_BY);
                }
                return SubsumptionEE.optionalAffinity(Affinity.OVERLAPS);
            }
            else if (t2.getUType().overlaps(UType.ATTRIBUTE))
            {
                return SubsumptionEE.optionalAffinity(Affinity.OVERLAPS);
            }
            return SubsumptionEE.optionalAffinity(Affinity.DISJOINT);
        }

        private static Optional<Affinity> getElementTypeAffinity(SchemaElementType t1, ItemType t2)
        {

            SchemaElementType elemType1 = t1;
            if (t2 is SchemaElementType)
            {
                SchemaElementType elemType2 = (SchemaElementType)t2;
                if (elemType1.getSchema() != elemType2.getSchema())
                {
                    return SubsumptionEE.optionalAffinity(Affinity.DISJOINT); // for now
                }
                PreparedSchema schema = (PreparedSchema)elemType1.getSchema();
                ElementDecl decl1 = elemType1.getElementDeclaration();
                ElementDecl decl2 = elemType2.getElementDeclaration();
                // Containment of the member sets decides the result: with members1 {A, B, C} and
                // members2 {B}, members2 lies inside members1, giving SUBSUMES.
                System.Collections.Generic.ISet<ElementDecl> members1 = schema.getSubstitutionGroupMembers(decl1);
                System.Collections.Generic.ISet<ElementDecl> members2 = schema.getSubstitutionGroupMembers(decl2);
                // This test runs before the reverse one, so equal sets, and an empty members2 for
                // which All is true, give SUBSUMES rather than SAME_TYPE or SUBSUMED_BY.
                if (members2.All(members1.Contains))
                {
                    return SubsumptionEE.optionalAffinity(Affinity.SUBSUMES);
                }
                if (members1.All(members2.Contains))
                {
                    return SubsumptionEE.optionalAffinity(Affinity.SUBSUMED_BY);
                }
                // Neither set contains the other: one shared declaration is enough for OVERLAPS,
                // none gives DISJOINT.
                foreach (ElementDecl member in members1)
                {
                    if (members2.Contains(member))
                    {
                        return SubsumptionEE.optionalAffinity(Affinity.OVERLAPS);
                    }
                }
                return SubsumptionEE.optionalAffinity(Affinity.DISJOINT);
            }
            // The bare element node-kind type admits every element, so it contains the
            // schema-element test.
            if (t2 == NodeKindType.ELEMENT)
            {
                return SubsumptionEE.optionalAffinity(Affinity.SUBSUMED_BY);
            }
            if (t2 is NamedXNodeType && ((NamedXNodeType)t2).getNodeKind() == Saxon.Hej.type.Type.ELEMENT
            && ((NamedXNodeType)t2).getQNameTest() is AnyQNameTest)
            {
                // A nillable declaration can yield nilled elements that a non-nillable any-name
                // test rejects, so the two only overlap.
                if (t1.isNillable() && !((NamedXNodeType)t2).isNillable())
                {
                    return SubsumptionEE.optionalAffinity(Affinity.OVERLAPS);
                }
                // With compatible nillability, declared content equal to or narrower than the
                // test's content gives SUBSUMED_BY.
                Affinity a = Subsumption.schemaTypeRelationship(t1.getContentType(), ((NamedXNodeType)t2).getContentType());
                if (a == Affinity.SAME_TYPE || a == Affinity.SUBSUMED_BY)
                {
                    return SubsumptionEE.optionalAffinity(Affinity.SUBSUMED_BY);
                }
                return SubsumptionEE.optionalAffinity(Affinity.OVERLAPS);
            }
            else
            {
                // Any other t2, including element tests with a specific name and non-element
                // types, gets OVERLAPS without further checks.
                return SubsumptionEE.optionalAffinity(Affinity.OVERLAPS);
            }
        }
    }
}
