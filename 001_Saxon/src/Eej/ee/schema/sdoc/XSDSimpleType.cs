/*
 * Compiles an xs:simpleType element into a SimpleTypeDefinition in three passes. prepareAttributes
 * checks the allowed attributes and names the type, or gives it a generated anonymous name and
 * registers it; it also sets the final prohibitions. validate checks that exactly one list, union
 * or restriction child follows an optional annotation, and it records the derivation method.
 * postValidate either carries out an xs:redefine, renaming the original type and making the new
 * one restrict it, or rejects self-derivation and links list and union members to their enclosing
 * type.
 */
using Saxon.Hej.tree.linked;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.expr;
using Saxon.Hej.value;
using System;
using Saxon.Ejava.util;
using Saxon.Hej.z;
using Saxon.Hej.lib;
using Saxon.Hej.type;
using Saxon.Eej.config;
namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDSimpleType : SchemaElement
    {
        /// <summary>
        /// True when this element is a direct child of xs:redefine; it decides which branch
        /// postValidate takes.
        /// </summary>
        private bool isRedefinition;

        /// <summary>
        /// Exposed through getSimpleTypeDefinition so that parent and sibling element classes can
        /// reference this definition.
        /// </summary>
        private SimpleTypeDefinition simpleTypeDef;

        /// <summary>
        /// Set in validate when a restriction child exists; postValidate requires it for a
        /// redefinition.
        /// </summary>
        internal bool foundRestriction = false;


        public XSDSimpleType()
        {
        }


        protected internal override void prepareAttributes()
        {
            PreparedSchema schema = getSchema();
            isRedefinition = (getParent() is XSDRedefine);
            AttributeMap atts = attributes();

            // Top-level types must have a name and may carry final; local types allow only id.
            if (isTopLevel()) {
                String[] permitted = {"final", "id", "name"};
                allowAttributes(atts, permitted);
                requireAttribute(atts, "name");
            } else {
                String[] permitted = {"id"};
                allowAttributes(atts, permitted);
            }

            String name = atts.getValue(NamespaceUri.NULL, "name");

            simpleTypeDef = new SimpleTypeDefinition((EnterpriseConfiguration)getConfiguration());
            simpleTypeDef.setLocator(this);
            simpleTypeDef.setSchemaDocumentURI(((NodeImpl)getParent()).getSystemId());
            processId();
            if (name != null) {
                StructuredQName qName = null;
                try {
                    qName = getComponentName(name, REQUIRE_TARGET_NS);
                } catch (SchemaException err) {
                    error(err.Message);
                    // On a bad name the error is reported, and StandardNames.SQ_XS_INVALID_NAME is
                    // used instead so that later steps still have a name.
                    qName = StandardNames.SQ_XS_INVALID_NAME;
                }

                int fp = getNamePool().allocateFingerprint(qName.getNamespaceUri(), qName.getLocalPart());
                simpleTypeDef.setTypeName(qName, fp);
                // A clash with an existing type is reported only outside a redefine and only for
                // fingerprints above 1023. Inside a redefine, the same name is required, as
                // postValidate checks.
                if (!isRedefinition && schema.getSchemaType(simpleTypeDef.getTypeName()) != null && fp > 1023) {
                    duplicate("type", qName);
                }
            } else {
                // Only anonymous types are added to the schema here; a redefined type is added in
                // postValidate.
                NodeName typeName = allocateAnonymousTypeCode();
                simpleTypeDef.setTypeName(typeName.getStructuredQName(), typeName.getFingerprint());
                schema.addType(simpleTypeDef);
            }

            String finalAtt = atts.getValue(NamespaceUri.NULL, "final");
            // Without final, the schema element's final default applies. Otherwise the value is
            // parsed, allowing extension, list, restriction and union.
            if (finalAtt == null) {
                simpleTypeDef.setFinalProhibitions(getXSDSchemaElement().getFinalDefault());
            } else {
                int finalValue = parseFinalOrBlock("final", finalAtt, SchemaType.DERIVATION_EXTENSION | SchemaType.DERIVATION_LIST | SchemaType.DERIVATION_RESTRICTION | SchemaType.DERIVATION_UNION);
                simpleTypeDef.setFinalProhibitions(finalValue);
            }
        }

        public SimpleTypeDefinition getSimpleTypeDefinition()
        {
            return simpleTypeDef;
        }

        public override void validate(SchemaCompiler compiler)
        {
            // Only state 1 ends the model, so exactly one of list, union or restriction is
            // required, optionally after one annotation.
            checkContentModel(stateTerms, stateTargets, false);

            foreach (NodeInfo child in children())
            {
                // The derivation method follows the single derivation child that the content model
                // allows.
                switch (child.getFingerprint()) {
                    case StandardNames.XS_RESTRICTION: {
                        foundRestriction = true;
                        simpleTypeDef.setDerivationMethod(SchemaType.DERIVATION_RESTRICTION);
                        break;
                    }
                    case StandardNames.XS_LIST: {
                        simpleTypeDef.setDerivationMethod(SchemaType.DERIVATION_LIST);
                        break;
                    }
                    case StandardNames.XS_UNION: {
                        simpleTypeDef.setDerivationMethod(SchemaType.DERIVATION_UNION);
                        break;
                    }
                }
            }
        }

        protected internal override bool isFinalState(int state)
        {
            return state == 1;
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            // The redefinition checks run in order, and each failure reports one error and stops.
            if (isRedefinition) {
                XSDRedefine parentElement = (XSDRedefine) getParent();
                PreparedSchema declaringSchema = parentElement.getExternalSchema();
                PreparedSchema baseSchema = parentElement.getRedefinedSchema();
                if (declaringSchema == null || baseSchema == null) {
                    // error already reported
                    return;
                }
                if (!foundRestriction) {
                    error("A redefined simple type must be a restriction");
                    return;
                }
                // The restriction's base must name this same type, because the redefinition
                // restricts the version it replaces.
                if (simpleTypeDef.getBaseTypeFingerprint() != simpleTypeDef.getFingerprint()) {
                    error("A redefined simple type must be based on the type with the same name");
                    return;
                }

                // The original type is looked up by name in the parent's external schema.
                SimpleType baseType = declaringSchema.getSimpleType(simpleTypeDef.getTypeName());
                if (baseType == null) {
                    error("Cannot redefine the simple type " + simpleTypeDef.getDescription() +
                            " because it is not present in the redefined schema");
                    return;
                }

                if (!(baseType is UserSimpleType)) {
                    error("Cannot redefine a built-in simple type (" + simpleTypeDef.getDescription() + ')');
                    return;
                }

                // A type found in a different source document only produces warning SXSD1016, and
                // processing continues.
                if (!parentElement.getExternalSchemaDocumentURI().Equals(((UserSimpleType) baseType).getSchemaDocumentURI())) {
                    compiler.warning("The redefined simple type was found, but not in the schema document referenced " +
                            "by the schemaLocation attribute of the containing <xs:redefine> element. This is not " +
                            "allowed by the XSD specification. However, Saxon does not currently " +
                            "enforce this rule.", "SXSD1016", this);
                }

                // A redefinition sits one level above the type it replaces; for example, a base at
                // level 1 gives level 2.
                simpleTypeDef.setRedefinitionLevel(baseType.getRedefinitionLevel() + 1);
                UserSimpleType originalType = (UserSimpleType) baseType;

                NamespaceUri targetNamespace = getXSDSchemaElement().getTargetNamespace();
                NamePool np = getNamePool();
                String localName = simpleTypeDef.getName();
                String prefix = simpleTypeDef.getTypeName().getPrefix();
                // The original is renamed so that both types can coexist. A type named size whose
                // new definition hashes to 12345 becomes size_12345 in the target namespace, with
                // a freshly allocated fingerprint.
                String copyName = localName + '_' + simpleTypeDef.GetHashCode().ToString();
                int copyFP = np.allocateFingerprint(targetNamespace, copyName);
                originalType.setTypeName(new StructuredQName(prefix, targetNamespace, copyName), copyFP);
                // change the name of the base type being redefined, and set it as the base type
                TypeReference tr = new TypeReference(copyFP, simpleTypeDef.getConfiguration(), this);
                // The new definition then restricts the renamed original rather than itself.
                simpleTypeDef.setBaseTypeReference(tr);

                // register both the original type and its redefinition
                baseSchema.addType(originalType);
                // Both types are registered in the redefined schema, the original under its new
                // name.
                baseSchema.addType(simpleTypeDef);

            } else {
                int fp = simpleTypeDef.getFingerprint();
                // Outside a redefine, a type whose base fingerprint equals its own is rejected;
                // when the fingerprint is -1, the check is skipped.
                if (fp != -1 && fp == simpleTypeDef.getBaseTypeFingerprint()) {
                    error("A simple type must not be based on itself");
                }
                if (getParent() is XSDList || getParent() is XSDUnion) {
                    // An anonymous member of a list or union takes the enclosing xs:simpleType's
                    // definition as its context component; the cast expects the grandparent to be
                    // an XSDSimpleType.
                    simpleTypeDef.setContextComponent(((XSDSimpleType) ((NodeImpl)getParent()).getParent()).getSimpleTypeDefinition());
                }
            }
        }


        /// <summary>
        /// State 0 is the start: annotation leads to 2, and list, union or restriction leads to 1.
        /// State 2 allows only those three, and state 1 allows nothing further.
        /// </summary>
        private static readonly int[] state0terms = { StandardNames.XS_LIST, StandardNames.XS_UNION,
            StandardNames.XS_RESTRICTION, StandardNames.XS_ANNOTATION};
        private static readonly int[] state0targets = { 1, 1, 1, 2 };
        private static readonly int[] state1terms = {};
        private static readonly int[] state1targets = {};
        private static readonly int[] state2terms = { StandardNames.XS_LIST, StandardNames.XS_UNION,
            StandardNames.XS_RESTRICTION };
        private static readonly int[] state2targets = { 1, 1, 1 };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets };
    }
}
