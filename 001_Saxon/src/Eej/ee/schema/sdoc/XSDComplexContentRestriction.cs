/*
 * Handles the xs:restriction child of xs:complexContent. prepareAttributes marks the enclosing
 * complex type as derived by restriction and records its base type by fingerprint, with special
 * handling for some fingerprints. validate checks the order of the children against a seven-state
 * table. postValidate copies what the children built (attribute uses, group references, wildcards,
 * the content particle, assertions and open content) onto that complex type.
 */
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
    * This class represents an xs:complexContent/xs:restriction element in the schema
    */
    public class XSDComplexContentRestriction : SchemaElement
    {
        private UserComplexType complexType;

        public XSDComplexContentRestriction()
        {
        }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts;

            try
            {
                // If the enclosing complex type cannot be found, the error is reported and
                // complexType stays null; postValidate returns early on that null.
                complexType = getContainingComplexType();
            }
            catch (SchemaException e)
            {
                e.setLocator(this);
                error(e);
                return;
            }

            complexType.setDerivationMethodName("restriction");
            complexType.setRestriction(true);

            atts = attributes();
            string[] attNames = new string[]
                    {"base", "id"};
            allowAttributes(atts, attNames);
            processId();

            string baseAtt = atts.getValue(NamespaceUri.NULL, "base");
            if (baseAtt != null)
            {
                int baseFP;
                try
                {
                    baseFP = getFingerprint(baseAtt, 0);
                }
                catch (SchemaException err)
                {
                    error(err.Message);
                    return;
                }

                // Two fingerprint pairs are singled out: the first only triggers a warning, while
                // the second is reported as an error. In both cases the base type reference is
                // still set below.
                if (baseFP == 634 || baseFP == 633)
                {
                    warning("Type " + baseAtt + " is recognized by Saxon but is not interoperable");
                }
                else if (baseFP == 632 || baseFP == 630)
                {
                    error("Type " + baseAtt + " cannot be used as a base type");
                }

                TypeReference typeReference = new TypeReference(baseFP, (EnterpriseConfiguration)getConfiguration(), this);
                complexType.setBaseTypeReference(typeReference);
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
        }

        /// <summary>
        /// Every state is accepting, so a restriction with no children is also valid.
        /// </summary>
        protected internal override bool isFinalState(int state)
        {
            return true;
        }

        public ComplexType getComplexType()
        {
            return complexType;
        }

        /// <summary>
        /// Children are applied in document order. A compositor or a group reference each calls
        /// setParticle, and attribute uses, group references and assertions are added one by one.
        /// </summary>
        public override void postValidate(SchemaCompiler compiler)
        {
            if (complexType == null)
            {
                return;
            }

            foreach (NodeInfo node in children())
            {
                switch (node.getFingerprint())
                {
                    case StandardNames.XS_ANY_ATTRIBUTE:
                        {
                            AttributeWildcard wild = ((XSDAnyAttribute)node).getWildcard();
                            complexType.setAnyAttribute(wild);
                            break;
                        }

                    case StandardNames.XS_ATTRIBUTE:
                        {
                            AttributeUse use = ((XSDAttribute)node).getAttributeUse();
                            complexType.addAttributeUse(use);
                            break;
                        }

                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        {
                            AttributeGroupReference gr =
                                ((XSDAttributeGroup)node).getAttributeGroupReference();
                            complexType.addAttributeGroupReference(gr);
                            break;
                        }

                    case StandardNames.XS_ALL:
                    case StandardNames.XS_SEQUENCE:
                    case StandardNames.XS_CHOICE:
                        {
                            complexType.setParticle(((XSDCompositor)node).getModelGroupParticle());
                            break;
                        }

                    case StandardNames.XS_GROUP:
                        {
                            ModelGroupParticle gr = ((XSDGroup)node).getGroupReference();
                            complexType.setParticle(gr);
                            break;
                        }

                    case StandardNames.XS_ASSERT:
                        {
                            Assertion assertion = ((XSDAssert)node).getAssertion();
                            complexType.addAssertion(assertion);
                            break;
                        }

                    case StandardNames.XS_OPEN_CONTENT:
                        {
                            // An openContent without an element wildcard yields a null wildcard,
                            // which is still passed on together with the mode.
                            Wildcard wild = ((XSDOpenContent)node).getElementWildcard()?.getWildcard();
                            string mode = ((XSDOpenContent)node).getMode();
                            complexType.setOpenContentWildcard(wild, mode, true);
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Transition table: state 0 is the start, and state 5, reached after an annotation,
        /// accepts the same terms except another annotation. openContent goes to 4, where a model
        /// group may still follow. A model group goes to 2. Attributes and attribute groups go to 1
        /// and may repeat. anyAttribute goes to 3, and assertions go to 6, where only more
        /// assertions may follow. For example, annotation, sequence, attribute, anyAttribute,
        /// assert goes 0 to 5 to 2 to 1 to 3 to 6.
        /// </summary>
        private static readonly int[] state0terms = new int[] {StandardNames.XS_CHOICE, StandardNames.XS_SEQUENCE, StandardNames.XS_ASSERT, StandardNames.XS_OPEN_CONTENT, StandardNames.XS_ANNOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ALL, StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP};
        private static readonly int[] state0targets = new int[] { 2, 2, 6, 4, 5, 1, 3, 2, 1, 2};
        private static readonly int[] state1terms = new int[] {StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT};
        private static readonly int[] state1targets = new int[] { 1, 1, 3, 6};
        private static readonly int[] state2terms = new int[] {StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT};
        private static readonly int[] state2targets = new int[] { 1, 1, 3, 6};
        private static readonly int[] state3terms = new int[] {StandardNames.XS_ASSERT};
        private static readonly int[] state3targets = new int[] { 6};
        private static readonly int[] state4terms = new int[] {StandardNames.XS_GROUP, StandardNames.XS_CHOICE, StandardNames.XS_ALL, StandardNames.XS_SEQUENCE, StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT};
        private static readonly int[] state4targets = new int[] { 2, 2, 2, 2, 1, 1, 3, 6};
        private static readonly int[] state5terms = new int[] {StandardNames.XS_CHOICE, StandardNames.XS_SEQUENCE, StandardNames.XS_ASSERT, StandardNames.XS_OPEN_CONTENT, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ALL, StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP};
        private static readonly int[] state5targets = new int[] { 2, 2, 6, 4, 1, 3, 2, 1, 2};
        private static readonly int[] state6terms = new int[] {StandardNames.XS_ASSERT};
        private static readonly int[] state6targets = new int[] { 6};
        private static readonly int[][] stateTerms = new int[][] { state0terms, state1terms, state2terms, state3terms, state4terms, state5terms, state6terms};
        private static readonly int[][] stateTargets = new int[][] { state0targets, state1targets, state2targets, state3targets, state4targets, state5targets, state6targets};
    }
}
