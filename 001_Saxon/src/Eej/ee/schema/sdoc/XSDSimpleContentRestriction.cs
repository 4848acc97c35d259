/*
 * Handles an xs:restriction inside xs:simpleContent, building parts of the containing complex type
 * in three passes. prepareAttributes marks the complex type as derived by restriction. It also
 * creates an anonymous SimpleTypeDefinition for the content, registers it, links it through a
 * TypeReference, and records the base attribute as the complex type's base. validate checks the
 * child sequence against the state tables; when there is no simpleType child, it gives the content
 * type the complex type's base. postValidate then copies attribute uses, attribute groups, the
 * wildcard and xs:assert onto the complex type, and copies facets and xs:assertion onto the
 * content type.
 */
using Saxon.Hej;
using System;
using Saxon.Hej.tree.linked;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Hej.expr;
using Saxon.Eej.config;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDSimpleContentRestriction : SchemaElement
    {
        /// <summary>
        /// The enclosing complex type, set in prepareAttributes and used by every later pass; it
        /// stays unset if no containing complex type is found.
        /// </summary>
        private UserComplexType complexType;
        /// <summary>
        /// Anonymous simple type describing the text content; it receives the facets collected in
        /// postValidate, and its base is set either in validate or from an inline simpleType child.
        /// </summary>
        private SimpleTypeDefinition simpleTypeDef;
        /// <summary>
        /// Term value placed at the end of several state term lists, always with target state 1;
        /// what it matches is decided by checkContentModel.
        /// </summary>
        private const int WILD = -1;

        public XSDSimpleContentRestriction() {}


        protected internal override void prepareAttributes()
        {
            PreparedSchema schema = getSchema();

            try {
                // If no containing complex type is found, the error is reported at this element
                // and the method stops, so neither complexType nor simpleTypeDef is created.
                complexType = getContainingComplexType();
            } catch (SchemaException e) {
                e.setLocator(this);
                error(e);
                return;
            }
            complexType.setDerivationMethodName("restriction");
            complexType.setRestriction(true);

            // The content type is created and registered before any attribute is checked, so it
            // exists in the schema even when base is missing or cannot be resolved.
            simpleTypeDef = new SimpleTypeDefinition((EnterpriseConfiguration)getConfiguration());
            simpleTypeDef.setLocator(this);
            simpleTypeDef.setIsSimpleContent(true);
            simpleTypeDef.setDerivationMethod(SchemaType.DERIVATION_RESTRICTION);
            simpleTypeDef.setContextComponent(complexType);
            // The generated name's fingerprint is what the TypeReference below is built from.
            NodeName typeName = allocateAnonymousTypeCode();
            simpleTypeDef.setTypeName(typeName.getStructuredQName(), typeName.getFingerprint());

            schema.addType(simpleTypeDef);

            // The reference is built from the fingerprint and also given its target directly, so
            // the complex type points at this exact definition object.
            TypeReference tr = new TypeReference(simpleTypeDef.getFingerprint(), (EnterpriseConfiguration)getConfiguration(), this);
            tr.setTarget(simpleTypeDef);
            complexType.setSimpleContentTypeReference(tr);

            AttributeMap atts = attributes();
            processId();

            String[] permitted = {"base", "id"};
            allowAttributes(atts, permitted);

            // A missing base is reported and ends processing, leaving the complex type with no
            // base type reference.
            String baseName = atts.getValue(NamespaceUri.NULL, "base");
            if (baseName == null)
            {
                missingAttribute("base");
                return;
            }
            int baseType;
            try {
                // A name that cannot be resolved to a fingerprint is reported by its message only,
                // and processing stops here.
                baseType = getFingerprint(baseName, 0);
            } catch (SchemaException e) {
                error(e.Message);
                return;
            }
            checkPermittedType(baseType, baseName, "a base type");

            // Only the complex type gets its base here; the content type's base is chosen later,
            // in validate or postValidate.
            TypeReference baseTypeRef = new TypeReference(baseType, (EnterpriseConfiguration)getConfiguration(), this);
            complexType.setBaseTypeReference(baseTypeRef);
        }


        /// <summary>
        /// The third argument to checkContentModel is true here, while the other element classes in
        /// this document pass false. After that structural check, the children are scanned for an
        /// inline simpleType.
        /// </summary>
        public override void validate(SchemaCompiler compiler)
        {
            // Content model: (annotation?, (simpleType?, (minExclusive | minInclusive | maxExclusive | maxInclusive
            //   | totalDigits | fractionDigits | length | minLength | maxLength | enumeration | whitespace | pattern
            //   | assertion)*)
            //   | ((attribute | attributeGroup)*, anyAttribute?))
            checkContentModel(stateTerms, stateTargets, true);

            // Unless there is an explicit xs:simpleType child,
            // use the base type of the containing complex type

            bool foundSimpleType = false;
            // This scan compares local names only, so any child named simpleType counts, whatever
            // its namespace.
            foreach (NodeInfo child in children())
            {
                String local = child.getLocalPart();
                if ("simpleType".Equals(local))
                {
                    foundSimpleType = true;
                }
            }

            if (!foundSimpleType)
            {
                // With no inline simpleType, the content type's base reference is built from the
                // same fingerprint as the complex type's base. An inline simpleType instead sets
                // that base in postValidate.
                TypeReference baseTypeRef = new TypeReference(complexType.getBaseTypeFingerprint(), (EnterpriseConfiguration)getConfiguration(), this);
                simpleTypeDef.setBaseTypeReference(baseTypeRef);
            }
        }

        protected internal override bool isFinalState(int state)
        {
            // Every state from 0 to 6 is accepted as an end point, so the element may stop after
            // any valid child or have no children at all.
            return state == 0 || state == 1 || state == 2 || state == 3 || state == 4
                    || state == 5 || state == 6;
        }

        /// <summary>
        /// Runs after validate and handles the children in document order. Attributes, attribute
        /// groups, the wildcard and xs:assert go to the complex type; an inline base, facets and
        /// xs:assertion go to the content type.
        /// </summary>
        public override void postValidate(SchemaCompiler compiler)
        {
            // Fingerprints of the facets seen so far, checked to report a facet given twice.
            IntSet foundFacets = new IntHashSet();

            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();

                switch (fp) {
                    case StandardNames.XS_ANY_ATTRIBUTE: {
                        AttributeWildcard wild = ((XSDAnyAttribute) child).getWildcard();
                        complexType.setAnyAttribute(wild);
                        break;
                    }
                    case StandardNames.XS_ATTRIBUTE: {
                        AttributeUse use = ((XSDAttribute) child).getAttributeUse();
                        complexType.addAttributeUse(use);
                        break;
                    }
                    case StandardNames.XS_ATTRIBUTE_GROUP: {
                        AttributeGroupReference use = ((XSDAttributeGroup) child).getAttributeGroupReference();
                        complexType.addAttributeGroupReference(use);
                        break;
                    }
                    // An inline simpleType replaces whatever base the content type already had,
                    // using a reference built from the child's fingerprint.
                    case StandardNames.XS_SIMPLE_TYPE: {
                        TypeReference typeRef = new TypeReference(((XSDSimpleType) child).getSimpleTypeDefinition().getFingerprint(),
                                                                  (EnterpriseConfiguration)getConfiguration(), this);
                        simpleTypeDef.setBaseTypeReference(typeRef);
                        break;
                    }
                    // xs:assert is attached to the whole complex type, while xs:assertion below
                    // becomes a facet of the content type.
                    case StandardNames.XS_ASSERT: {
                        Assertion assertion = ((XSDAssert) child).getAssertion();
                        complexType.addAssertion(assertion);
                        break;
                    }
                    case StandardNames.XS_ASSERTION: {
                        // In XSD 1.0 mode the error is reported, but the assertion is still turned
                        // into a facet.
                        if (compiler.getLanguageVersion() == Configuration.XSD10) {
                            error("To use xs:assertion, you must set xsdversion=1.1");
                        }
                        Assertion a = ((XSDAssert) child).getAssertion();
                        Facet assertFacet = new AssertionFacet(a);
                        assertFacet.setMessage(a.getMessage());
                        // simpleTypeDef is null only when prepareAttributes stopped before
                        // creating it.
                        if (simpleTypeDef != null) {
                            simpleTypeDef.addFacet(assertFacet);
                        }
                        break;
                    }
                    case StandardNames.XS_ENUMERATION:
                    case StandardNames.XS_EXPLICIT_TIMEZONE:
                    case StandardNames.XS_FRACTION_DIGITS:
                    case StandardNames.XS_LENGTH:
                    case StandardNames.XS_MAX_EXCLUSIVE:
                    case StandardNames.XS_MAX_INCLUSIVE:
                    case StandardNames.XS_MAX_LENGTH:
                    case StandardNames.XS_MAX_SCALE:
                    case StandardNames.XS_MIN_EXCLUSIVE:
                    case StandardNames.XS_MIN_INCLUSIVE:
                    case StandardNames.XS_MIN_LENGTH:
                    case StandardNames.XS_MIN_SCALE:
                    case StandardNames.XS_PATTERN:
                    case StandardNames.XS_TOTAL_DIGITS:
                    case StandardNames.XS_WHITE_SPACE: {
                        // enumeration and pattern may appear more than once
                        if (fp != StandardNames.XS_ENUMERATION && fp != StandardNames.XS_PATTERN) {
                            // A repeat is reported, but the facet is still recorded and added: two
                            // length children give one error and two length facets.
                            if (foundFacets.contains(fp)) {
                                error("The " + child.getDisplayName() + " facet must not appear more than once");
                            }
                            foundFacets.add(fp);
                        }
                        XSDFacet facetElement = (XSDFacet) child;
                        Facet facet = facetElement.getFacet();
                        // inline assertions do not actually build a facet
                        if (facet != null && simpleTypeDef != null) {
                            simpleTypeDef.addFacet(facet);
                        }
                        break;
                    }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// State 0 is the start state. Reading the targets: annotation leads to 4, simpleType to 6,
        /// anyAttribute to 2, attribute or attributeGroup to 5, xs:assert to 3, and every facet,
        /// xs:assertion and WILD to 1.
        /// </summary>
        private static readonly int[] state0terms = {StandardNames.XS_MIN_INCLUSIVE,
            StandardNames.XS_TOTAL_DIGITS, StandardNames.XS_ANNOTATION,
            StandardNames.XS_PATTERN, StandardNames.XS_MAX_INCLUSIVE, StandardNames.XS_ASSERTION,
            StandardNames.XS_LENGTH, StandardNames.XS_MAX_SCALE, StandardNames.XS_ANY_ATTRIBUTE,
            StandardNames.XS_MIN_EXCLUSIVE, StandardNames.XS_ATTRIBUTE_GROUP,
            StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_WHITE_SPACE, StandardNames.XS_MAX_EXCLUSIVE,
            StandardNames.XS_ASSERT, StandardNames.XS_FRACTION_DIGITS, StandardNames.XS_MIN_LENGTH,
            StandardNames.XS_EXPLICIT_TIMEZONE, StandardNames.XS_MIN_SCALE, StandardNames.XS_ENUMERATION,
            StandardNames.XS_MAX_LENGTH, StandardNames.XS_ATTRIBUTE,
            WILD};
        /// <summary>
        /// Targets line up index by index with state0terms (23 entries each), so both arrays must
        /// keep the same length and order when a term is added.
        /// </summary>
        private static readonly int[] state0targets = {1, 1, 4, 1, 1, 1, 1, 1, 2, 1, 5, 6, 1, 1, 3,
                1, 1, 1, 1, 1, 1, 5, 1};
        /// <summary>
        /// State 1 follows a facet. More facets, attributes, anyAttribute or xs:assert may follow,
        /// but annotation and simpleType may not.
        /// </summary>
        private static readonly int[] state1terms = {
            StandardNames.XS_MIN_INCLUSIVE,
            StandardNames.XS_TOTAL_DIGITS, StandardNames.XS_PATTERN, StandardNames.XS_MAX_INCLUSIVE,
            StandardNames.XS_ASSERTION, StandardNames.XS_LENGTH, StandardNames.XS_MAX_SCALE,
            StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_MIN_EXCLUSIVE, StandardNames.XS_ATTRIBUTE_GROUP,
            StandardNames.XS_WHITE_SPACE, StandardNames.XS_MAX_EXCLUSIVE, StandardNames.XS_ASSERT,
            StandardNames.XS_FRACTION_DIGITS, StandardNames.XS_MIN_LENGTH, StandardNames.XS_EXPLICIT_TIMEZONE,
            StandardNames.XS_MIN_SCALE, StandardNames.XS_ENUMERATION, StandardNames.XS_MAX_LENGTH,
            StandardNames.XS_ATTRIBUTE, WILD };
        private static readonly int[] state1targets = { 1, 1, 1, 1, 1, 1, 1, 2, 1, 5, 1, 1, 3, 1, 1, 1, 1,
                1, 1, 5, 1 };
        /// <summary>
        /// State 2 follows anyAttribute and state 3 follows xs:assert. Both allow only further
        /// xs:assert elements, so no attribute declaration or facet can come after them.
        /// </summary>
        private static readonly int[] state2terms = { StandardNames.XS_ASSERT };
        private static readonly int[] state2targets = { 3 };
        private static readonly int[] state3terms = {
            StandardNames.XS_ASSERT
        };
        private static readonly int[] state3targets = { 3 };
        /// <summary>
        /// State 4 follows annotation and matches state 0 without annotation, so at most one
        /// annotation is allowed, and only first.
        /// </summary>
        private static readonly int[] state4terms = { StandardNames.XS_MIN_INCLUSIVE,
            StandardNames.XS_TOTAL_DIGITS, StandardNames.XS_PATTERN, StandardNames.XS_MAX_INCLUSIVE,
            StandardNames.XS_ASSERTION, StandardNames.XS_LENGTH, StandardNames.XS_MAX_SCALE,
            StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_MIN_EXCLUSIVE, StandardNames.XS_ATTRIBUTE_GROUP,
            StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_WHITE_SPACE, StandardNames.XS_MAX_EXCLUSIVE,
            StandardNames.XS_ASSERT, StandardNames.XS_FRACTION_DIGITS, StandardNames.XS_MIN_LENGTH,
            StandardNames.XS_EXPLICIT_TIMEZONE, StandardNames.XS_MIN_SCALE, StandardNames.XS_ENUMERATION,
            StandardNames.XS_MAX_LENGTH, StandardNames.XS_ATTRIBUTE, WILD };
        private static readonly int[] state4targets = { 1, 1, 1, 1, 1, 1, 1, 2, 1, 5, 6, 1, 1, 3, 1, 1, 1,
                1, 1, 1, 5, 1 };
        /// <summary>
        /// State 5 follows an attribute or attributeGroup; facets and simpleType are no longer
        /// allowed.
        /// </summary>
        private static readonly int[] state5terms = { StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT,
            StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP };
        private static readonly int[] state5targets = { 2, 3, 5, 5 };
        /// <summary>
        /// State 6 follows simpleType and matches state 4 without simpleType, so only one inline
        /// type is allowed. Worked path: annotation, simpleType, pattern, attribute, anyAttribute,
        /// assert goes through states 0, 4, 6, 1, 5, 2, 3.
        /// </summary>
        private static readonly int[] state6terms = { StandardNames.XS_MIN_INCLUSIVE,
            StandardNames.XS_TOTAL_DIGITS, StandardNames.XS_PATTERN, StandardNames.XS_MAX_INCLUSIVE,
            StandardNames.XS_ASSERTION, StandardNames.XS_LENGTH, StandardNames.XS_MAX_SCALE,
            StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_MIN_EXCLUSIVE, StandardNames.XS_ATTRIBUTE_GROUP,
            StandardNames.XS_WHITE_SPACE, StandardNames.XS_MAX_EXCLUSIVE, StandardNames.XS_ASSERT,
            StandardNames.XS_FRACTION_DIGITS, StandardNames.XS_MIN_LENGTH, StandardNames.XS_EXPLICIT_TIMEZONE,
            StandardNames.XS_MIN_SCALE, StandardNames.XS_ENUMERATION, StandardNames.XS_MAX_LENGTH,
            StandardNames.XS_ATTRIBUTE, WILD };
        private static readonly int[] state6targets = { 1, 1, 1, 1, 1, 1, 1, 2, 1, 5, 1, 1, 3, 1, 1, 1, 1,
                1, 1, 5, 1 };
        /// <summary>
        /// The position in these two arrays is the state number that the target values and
        /// isFinalState refer to.
        /// </summary>
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms,
            state3terms, state4terms, state5terms, state6terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets, state3targets,
            state4targets, state5targets, state6targets };
    }
}
