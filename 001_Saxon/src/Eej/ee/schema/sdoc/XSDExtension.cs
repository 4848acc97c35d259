using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:extension within xs:complexContent or xs:simpleContent: marks the containing complex
    /// type as derived by extension from the base type and adds the children's particle, attributes,
    /// wildcards, assertions and open content to it.
    /// </summary>
    public class XSDExtension : SchemaElement
    {
        private UserComplexType complexType;

        public XSDExtension() { }

        protected internal override void prepareAttributes()
        {
            try
            {
                // On failure complexType stays null, so postValidate then does nothing.
                complexType = getContainingComplexType();
            }
            catch (SchemaException e)
            {
                e.setLocator(this);
                error(e);
                return;
            }
            // The derivation method is recorded before the attributes are checked, so it holds
            // even if base is missing or bad.
            complexType.setDerivationMethodName("extension");
            complexType.setRestriction(false);

            AttributeMap atts = attributes();
            string[] attNames = { "base", "id" };
            allowAttributes(atts, attNames);
            processId();

            string baseAtt = atts.getValue(NamespaceUri.NULL, "base");
            if (baseAtt == null)
            {
                missingAttribute("base");
                // Without base, no base type reference is set.
                return;
            }
            int baseFP;
            try
            {
                baseFP = getFingerprint(baseAtt, USE_DEFAULT_NS);
            }
            catch (SchemaException err)
            {
                error(err.Message);
                return;
            }
            checkPermittedType(baseFP, baseAtt, "a base type");
            complexType.setBaseTypeReference(new TypeReference(baseFP, (EnterpriseConfiguration)getConfiguration(), this));
        }

        public override void validate(SchemaCompiler compiler)
        {
            // Under simpleContent no model group or openContent may appear, so a smaller set of
            // tables is used.
            bool simple = getParent().getFingerprint() == StandardNames.XS_SIMPLE_CONTENT;
            checkContentModel(simple ? simpleTerms : complexTerms, simple ? simpleTargets : complexTargets, false);
        }

        /// <summary>Every child is optional, so every state is final.</summary>
        protected internal override bool isFinalState(int state) => true;

        public override void postValidate(SchemaCompiler compiler)
        {
            // Null when the containing complex type could not be found.
            if (complexType == null)
            {
                return;
            }
            foreach (NodeInfo node in children())
            {
                switch (node.getFingerprint())
                {
                    case StandardNames.XS_ANY_ATTRIBUTE:
                        complexType.setAnyAttribute(((XSDAnyAttribute)node).getWildcard());
                        break;
                    case StandardNames.XS_ATTRIBUTE:
                        complexType.addAttributeUse(((XSDAttribute)node).getAttributeUse());
                        break;
                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        complexType.addAttributeGroupReference(((XSDAttributeGroup)node).getAttributeGroupReference());
                        break;
                    case StandardNames.XS_ALL:
                    case StandardNames.XS_SEQUENCE:
                    case StandardNames.XS_CHOICE:
                        // Only one model group is allowed by the content model, so this runs at
                        // most once.
                        complexType.setParticle(((XSDCompositor)node).getModelGroupParticle());
                        break;
                    case StandardNames.XS_GROUP:
                        complexType.setParticle(((XSDGroup)node).getGroupReference());
                        break;
                    case StandardNames.XS_ASSERT:
                        complexType.addAssertion(((XSDAssert)node).getAssertion());
                        break;
                    case StandardNames.XS_OPEN_CONTENT:
                        // An openContent without a wildcard child passes a null wildcard together
                        // with its mode.
                        complexType.setOpenContentWildcard(((XSDOpenContent)node).getElementWildcard()?.getWildcard(),
                            ((XSDOpenContent)node).getMode(), true);
                        break;
                }
            }
        }

        // States: 0 start, 1 after attributes, 2 after anyAttribute, 3 after assert, 4 after annotation,
        // 5 after openContent, 6 after the model group (group, all, choice or sequence).
        private static readonly int[] attributeTerms = { StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT };
        private static readonly int[] attributeTargets = { 1, 1, 2, 3 };
        private static readonly int[] assertTerms = { StandardNames.XS_ASSERT };
        private static readonly int[] assertTargets = { 3 };
        private static readonly int[] groupTerms = { StandardNames.XS_GROUP, StandardNames.XS_ALL, StandardNames.XS_CHOICE, StandardNames.XS_SEQUENCE };
        private static readonly int[] groupTargets = { 6, 6, 6, 6 };
        /// <summary>
        /// After openContent, a model group or the attribute children may follow.
        /// </summary>
        private static readonly int[] openContentTerms = [.. groupTerms, .. attributeTerms];
        private static readonly int[] openContentTargets = [.. groupTargets, .. attributeTargets];
        private static readonly int[] startTerms = { StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_ASSERT,
            StandardNames.XS_OPEN_CONTENT, StandardNames.XS_GROUP, StandardNames.XS_ALL, StandardNames.XS_CHOICE, StandardNames.XS_SEQUENCE };
        private static readonly int[] startTargets = { 1, 1, 2, 3, 5, 6, 6, 6, 6 };
        private static readonly int[] complexStartTerms = [StandardNames.XS_ANNOTATION, .. startTerms];
        private static readonly int[] complexStartTargets = [4, .. startTargets];
        /// <summary>
        /// Under simpleContent only annotation, attributes and asserts are allowed.
        /// </summary>
        private static readonly int[] simpleStartTerms = [StandardNames.XS_ANNOTATION, .. attributeTerms];
        private static readonly int[] simpleStartTargets = [4, .. attributeTargets];
        /// <summary>
        /// The row index is the state. After anyAttribute (2) or assert (3) only assert may follow;
        /// after annotation (4) anything but another annotation; after a model group (6) only
        /// attribute children. annotation, sequence, attribute, assert moves through states 4, 6, 1
        /// and 3.
        /// </summary>
        private static readonly int[][] complexTerms = { complexStartTerms, attributeTerms, assertTerms, assertTerms, startTerms, openContentTerms, attributeTerms };
        private static readonly int[][] complexTargets = { complexStartTargets, attributeTargets, assertTargets, assertTargets, startTargets, openContentTargets, attributeTargets };
        private static readonly int[][] simpleTerms = { simpleStartTerms, attributeTerms, assertTerms, assertTerms, attributeTerms };
        private static readonly int[][] simpleTargets = { simpleStartTargets, attributeTargets, assertTargets, assertTargets, attributeTargets };
    }
}
