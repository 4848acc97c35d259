/*
 * Handles an xs:restriction inside xs:simpleType by filling in the containing SimpleTypeDefinition
 * rather than building a new one. prepareAttributes resolves an optional base attribute into the
 * type's base reference. validate checks the child order and that the base comes from exactly one
 * source: the attribute or an inline simpleType. postValidate adds ordinary facets, assertion
 * facets and preprocess facets, and sets the base from an inline simpleType.
 */
using Saxon.Hej;
using System;
using Saxon.Hej.tree.linked;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDSimpleTypeRestriction : SchemaElement
    {
        /// <summary>
        /// The definition of the enclosing simple type, obtained from getContainingSimpleType;
        /// every facet and the base are written into it.
        /// </summary>
        private SimpleTypeDefinition typeDefinition;
        /// <summary>
        /// True when a base attribute is present.
        /// </summary>
        private bool foundBase;


        public XSDSimpleTypeRestriction()
        {
        }


        protected internal override void prepareAttributes()
        {
            typeDefinition = getContainingSimpleType();
            AttributeMap atts = attributes();
            String[] permitted = { "base", "id" };
            allowAttributes(atts, permitted);
            processId();

            String baseName = atts.getValue(NamespaceUri.NULL, "base");
            // Set before the name is resolved, so a base that fails to resolve still counts as
            // present in validate.
            foundBase = (baseName != null);
            if (foundBase) {
                int baseType;
                try {
                    // A resolution failure is reported by its message and leaves the type with no
                    // base from the attribute.
                    baseType = getFingerprint(baseName, 0);
                } catch (SchemaException e) {
                    error(e.Message);
                    return;
                }
                checkPermittedType(baseType, baseName, "a base type");
                TypeReference typeRef = new TypeReference(baseType, typeDefinition.getConfiguration(), this);
                typeDefinition.setBaseTypeReference(typeRef);
            }
        }



        /// <summary>
        /// Runs the children through the state tables, then checks how the base is supplied.
        /// </summary>
        public override void validate(SchemaCompiler compiler)
        {
            // Content model: (annotation?, (simpleType?, (minInclusive | minExclusive | maxInclusive | maxExclusive
            //   | totalDigits | fractionDigits | length | minLength | maxLength | enumeration
            //   | whitespace | pattern | assertion | preprocess)*))
            checkContentModel(stateTerms, stateTargets, false);

            bool foundSimpleType = false;

            foreach (NodeInfo child in children())
            {
                if (child.getFingerprint() == StandardNames.XS_SIMPLE_TYPE) {
                    foundSimpleType = true;
                    // When both base and an inline simpleType are present, the conflict is
                    // reported and the method returns at once, skipping the check below.
                    if (foundBase) {
                        // check the base attribute and child element are never present together
                        mutuallyExclusiveElementAndAttribute("simpleType", "base");
                        return;
                    }
                }
            }

            // Without base and without simpleType there is nothing to restrict, so this is an
            // error; with exactly one of them, validate is satisfied.
            if (!foundBase && !foundSimpleType) {
                error("A restriction element must either have a 'base' attribute or contain a 'simpleType' definition");
            }
        }

        protected internal override bool isFinalState(int state)
        {
            // All four states are end states, so a restriction with a base and no children is
            // accepted.
            return state == 0 || state == 1 || state == 2 || state == 3;
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            // Fingerprints of the facets already seen, checked to report a facet given twice.
            IntSet foundFacets = new IntHashSet();

            foreach (NodeInfo child in children())
            {
                // Every child is skipped when no containing type definition was found.
                if (typeDefinition != null) {
                    int fp = child.getFingerprint();

                    switch (fp) {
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
                        case StandardNames.XS_WHITE_SPACE:
                        case StandardNames.SAXON_DISTINCT:
                        case StandardNames.SAXON_ORDER: {
                            // enumeration and pattern may appear more than once
                            if (fp != StandardNames.XS_ENUMERATION && fp != StandardNames.XS_PATTERN) {
                                // A second occurrence, such as two maxLength children, is
                                // reported, and the second facet is still added.
                                if (foundFacets.contains(fp)) {
                                    error("The " + child.getDisplayName() + " facet must not appear more than once");
                                }
                                foundFacets.add(fp);
                            }
                            XSDFacet facetElement = (XSDFacet) child;
                            Facet facet = facetElement.getFacet();
                            // inline assertions do not actually build a facet
                            if (facet != null) {
                                typeDefinition.addFacet(facet);
                            }
                            break;
                        }
                        // An inline simpleType supplies the base; validate reports an error when a
                        // base attribute is also present.
                        case StandardNames.XS_SIMPLE_TYPE: {
                            TypeReference typeRef = new TypeReference(((XSDSimpleType) child).getSimpleTypeDefinition().getFingerprint(), compiler.getConfiguration(), this);
                            typeDefinition.setBaseTypeReference(typeRef);
                            break;
                        }
                        case StandardNames.XS_ASSERTION: {
                            // Under XSD 1.0 the error is reported, but the assertion facet is
                            // still added.
                            if (compiler.getLanguageVersion() == Configuration.XSD10) {
                                error("To use xs:assertion, you must set xsdversion=1.1");
                            }
                            Assertion a = ((XSDAssert) child).getAssertion();
                            Facet assertFacet = new AssertionFacet(a);
                            assertFacet.setMessage(a.getMessage());
                            typeDefinition.addFacet(assertFacet);
                            break;
                        }
                        // saxon:preprocess also needs XSD 1.1 and, like xs:assertion, is still
                        // added after the error.
                        case StandardNames.SAXON_PREPROCESS: {
                            if (compiler.getLanguageVersion() == Configuration.XSD10) {
                                error("To use saxon:preprocess, you must set xsdversion=1.1");
                            }
                            Assertion sideA = ((SaxonPreprocess) child).getAction();
                            Assertion sideB = ((SaxonPreprocess) child).getReverseAction();
                            
                            // The facet holds both the forward action and the reverse action taken
                            // from the element.
                            Facet preprocessFacet = new PreprocessFacet(sideA, sideB);
                            typeDefinition.addFacet(preprocessFacet);
                            break;
                        }
                        default:
                            // No action for annotation elements
                            break;
                    }

                }
            }
        }


        /// <summary>
        /// State 0 is the start: simpleType leads to 2, annotation to 3, and any facet, assertion,
        /// saxon:preprocess, saxon:distinct or saxon:order to 1.
        /// </summary>
        private static readonly int[] state0terms = { StandardNames.XS_MIN_LENGTH, StandardNames.XS_FRACTION_DIGITS,
            StandardNames.XS_MAX_LENGTH, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_ANNOTATION,
            StandardNames.XS_PATTERN, StandardNames.XS_ENUMERATION, StandardNames.XS_MAX_INCLUSIVE,
            StandardNames.XS_MIN_INCLUSIVE, StandardNames.XS_LENGTH, StandardNames.XS_WHITE_SPACE,
            StandardNames.XS_MAX_EXCLUSIVE, StandardNames.XS_MIN_EXCLUSIVE, StandardNames.XS_TOTAL_DIGITS,
            StandardNames.XS_EXPLICIT_TIMEZONE, StandardNames.XS_ASSERTION, StandardNames.SAXON_PREPROCESS,
            StandardNames.SAXON_DISTINCT, StandardNames.SAXON_ORDER,
            StandardNames.XS_MIN_SCALE, StandardNames.XS_MAX_SCALE };
        /// <summary>
        /// Each target lines up with the term at the same index; both arrays hold 21 entries and
        /// must change together.
        /// </summary>
        private static readonly int[] state0targets = { 1, 1, 1, 2, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
                1, 1, 1, 1, 1, 1 };
        /// <summary>
        /// State 1 follows a facet and state 2 follows simpleType. Both allow only more facets,
        /// each leading to state 1, so simpleType must come before every facet.
        /// </summary>
        private static readonly int[] state1terms = {
                StandardNames.XS_MIN_LENGTH, StandardNames.XS_FRACTION_DIGITS, StandardNames.XS_MAX_LENGTH,
                StandardNames.XS_PATTERN, StandardNames.XS_ENUMERATION, StandardNames.XS_MAX_INCLUSIVE,
                StandardNames.XS_MIN_INCLUSIVE, StandardNames.XS_LENGTH, StandardNames.XS_WHITE_SPACE,
                StandardNames.XS_MAX_EXCLUSIVE, StandardNames.XS_MIN_EXCLUSIVE, StandardNames.XS_TOTAL_DIGITS,
                StandardNames.XS_EXPLICIT_TIMEZONE, StandardNames.XS_ASSERTION,
                StandardNames.XS_MIN_SCALE, StandardNames.XS_MAX_SCALE, StandardNames.SAXON_PREPROCESS,
                StandardNames.SAXON_DISTINCT, StandardNames.SAXON_ORDER };
        private static readonly int[] state1targets = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
                1, 1 };
        private static readonly int[] state2terms = { StandardNames.XS_MIN_LENGTH, StandardNames.XS_FRACTION_DIGITS,
            StandardNames.XS_MAX_LENGTH, StandardNames.XS_PATTERN, StandardNames.XS_ENUMERATION,
            StandardNames.XS_MAX_INCLUSIVE, StandardNames.XS_MIN_INCLUSIVE, StandardNames.XS_LENGTH,
            StandardNames.XS_WHITE_SPACE, StandardNames.XS_MAX_EXCLUSIVE, StandardNames.XS_MIN_EXCLUSIVE,
            StandardNames.XS_TOTAL_DIGITS, StandardNames.XS_EXPLICIT_TIMEZONE, StandardNames.XS_ASSERTION,
            StandardNames.XS_MIN_SCALE, StandardNames.XS_MAX_SCALE, StandardNames.SAXON_PREPROCESS,
            StandardNames.SAXON_DISTINCT, StandardNames.SAXON_ORDER };
        private static readonly int[] state2targets = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
                1, 1 };
        /// <summary>
        /// State 3 follows annotation and allows simpleType (to 2) or facets (to 1), so annotation
        /// can appear once and only first. Worked path: annotation, simpleType, enumeration,
        /// enumeration goes through states 0, 3, 2, 1, 1.
        /// </summary>
        private static readonly int[] state3terms = { StandardNames.XS_MIN_LENGTH, StandardNames.XS_FRACTION_DIGITS,
            StandardNames.XS_MAX_LENGTH, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_PATTERN,
            StandardNames.XS_ENUMERATION, StandardNames.XS_MAX_INCLUSIVE, StandardNames.XS_MIN_INCLUSIVE,
            StandardNames.XS_LENGTH, StandardNames.XS_WHITE_SPACE, StandardNames.XS_MAX_EXCLUSIVE,
            StandardNames.XS_MIN_EXCLUSIVE, StandardNames.XS_TOTAL_DIGITS, StandardNames.XS_EXPLICIT_TIMEZONE,
            StandardNames.XS_ASSERTION, StandardNames.XS_MIN_SCALE, StandardNames.XS_MAX_SCALE,
            StandardNames.SAXON_PREPROCESS, StandardNames.SAXON_DISTINCT, StandardNames.SAXON_ORDER };
        private static readonly int[] state3targets = { 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
                1, 1, 1 };
        /// <summary>
        /// The array index is the state number used in the target arrays and in isFinalState.
        /// </summary>
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms, state3terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets,  state2targets, state3targets };

    }
}
