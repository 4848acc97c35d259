/*
 * Compiles an xs:group element of a schema document into schema components. A top-level element
 * becomes a ModelGroupDefinition, and any other becomes a ModelGroupParticle that refers to a
 * named group. prepareAttributes runs first and decides which of the two fields is set; validate
 * then checks the children, and postValidate attaches the compiled compositor particles to a
 * definition. When the parent is an xs:redefine, postValidate also links the new definition to the
 * group it replaces. It renames any self-reference so that it reaches the original group under a
 * generated name, and registers the new definition in the redefined schema.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDGroup : SchemaElement
    {
        /// <summary>
        /// Set only for a top-level group; after prepareAttributes exactly one of this field and
        /// modelGroupParticle is non-null.
        /// </summary>
        private ModelGroupDefinition groupDeclaration;
        private ModelGroupParticle modelGroupParticle = null;
        /// <summary>
        /// Record whether minOccurs or maxOccurs appeared, so validate can report them alongside an
        /// xs:all child.
        /// </summary>
        private bool foundMinOccurs = false;
        private bool foundMaxOccurs = false;
        /// <summary>
        /// True when the parent element is an xs:redefine; postValidate uses it to choose the
        /// redefinition path.
        /// </summary>
        private bool isRedefinition;

        
        public XSDGroup() {}


        
        /// <summary>
        /// Builds the component that matches the element's position and checks its attributes;
        /// validate and postValidate rely on the fields set here.
        /// </summary>
        protected internal override void prepareAttributes()
        {

            PreparedSchema schema = getSchema();
            isRedefinition = getParent() is XSDRedefine;

            AttributeMap atts = attributes();

            if (isTopLevel()) {
                groupDeclaration = new ModelGroupDefinition(getConfiguration(), this);
                groupDeclaration.setSchemaDocumentURI(getParent().getSystemId());
                string[] permitted = {"id", "name"};
                allowAttributes(atts, permitted);
                requireAttribute(atts, "name");
            } else {
                modelGroupParticle = new ModelGroupParticle(getConfiguration(), this);
                // The reference particle is registered with the schema as soon as it is created.
                schema.addComponent(modelGroupParticle);
                string[] permitted = {"id", "maxOccurs", "minOccurs", "ref"};
                allowAttributes(atts, permitted);
                requireAttribute(atts, "ref");
            }

            string namev = atts.getValue(NamespaceUri.NULL, "name");
            if (groupDeclaration != null) {
                if (namev != null) {
                    StructuredQName qName;
                    try {
                        // A name that cannot be resolved is reported and replaced by the standard
                        // invalid-name placeholder, so compilation can continue and report further
                        // errors.
                        qName = getComponentName(namev, 1);
                    } catch (SchemaException err) {
                        error(err.Message);
                        qName = StandardNames.SQ_XS_INVALID_NAME;
                    }
                    groupDeclaration.setModelGroupName(qName);
                } else {
                    if (namev == null) {
                        groupDeclaration.setModelGroupName(StandardNames.SQ_XS_INVALID_NAME);
                    }
                }
            }

            string max = atts.getValue(NamespaceUri.NULL, "maxOccurs");
            // The occurrence attributes only take effect when a reference particle exists; the
            // parsed value is stored on that particle.
            if (max != null && modelGroupParticle != null) {
                foundMaxOccurs = true;
                if (groupDeclaration != null) {
                    mutuallyExclusiveAttributes("name", "maxOccurs");
                } else {
                    int maxOccurs = processMaxOccurs(max);
                    modelGroupParticle.setMaxOccurs(maxOccurs);
                }
            }

            string min = atts.getValue(NamespaceUri.NULL, "minOccurs");
            if (min != null && modelGroupParticle != null) {
                foundMinOccurs = true;
                if (groupDeclaration != null) {
                    mutuallyExclusiveAttributes("name", "minOccurs");
                } else {
                    int minOccurs = processMinOccurs(min);
                    modelGroupParticle.setMinOccurs(minOccurs);
                }
            }

            // Checked after both bounds are set; the check is skipped when maxOccurs is -1, so
            // minOccurs=3 with maxOccurs=2 is an error while minOccurs=3 with -1 passes.
            if (modelGroupParticle != null) {
                int highest = modelGroupParticle.getMaxOccurs();
                if (highest != -1 && modelGroupParticle.getMinOccurs() > highest) {
                    error("maxOccurs must not be less than minOccurs");
                }
            }

            string refAtt = atts.getValue(NamespaceUri.NULL, "ref");
            if (refAtt != null && modelGroupParticle != null) {

                if (groupDeclaration != null) {
                    // A <group> definition
                    mutuallyExclusiveAttributes("name", "ref");
                } else {
                    // A <group> reference
                    StructuredQName qName;
                    try {
                        // The referenced group's name is stored now and resolved later; if it
                        // cannot be parsed, the error is reported and the method returns at once.
                        qName = getComponentName(refAtt, 0);
                    } catch (SchemaException err) {
                        error(err.Message);
                        return;
                    }
                    modelGroupParticle.setTargetComponentName(qName);
                }
            }

            processId();

        }

        public ModelGroupDefinition getGroupDeclaration()
        {
            return groupDeclaration;
        }

        public ModelGroupParticle getGroupReference()
        {
            return modelGroupParticle;
        }
        
        /// <summary>
        /// Enforces the child order: at most one annotation, placed first, followed by at most one
        /// xs:all, xs:sequence or xs:choice, and a group reference may have no compositor at all.
        /// prior tracks the last compositor seen, so a second compositor or a later annotation is
        /// reported.
        /// </summary>
        public override void validate(SchemaCompiler compiler)
        {
            bool seenAnnotation = false;
            NodeInfo prior = null;

            foreach (NodeInfo child in children()) {
                switch (child.getFingerprint()) {
                    case StandardNames.XSD_ANNOTATION:
                        if (seenAnnotation) {
                            duplicateElement("annotation");
                        }
                        if (prior != null) {
                            mustBeFirstElement("annotation");
                        }
                        seenAnnotation = true;
                        // continue skips the compositor checks below, so an annotation never
                        // becomes prior.
                        continue;

                    case StandardNames.XSD_ALL:
                        // An xs:all child cannot be combined with the occurrence attributes
                        // recorded in prepareAttributes.
                        if (foundMinOccurs) {
                            mutuallyExclusiveElementAndAttribute("all", "minOccurs");
                        }
                        if (foundMaxOccurs) {
                            mutuallyExclusiveElementAndAttribute("all", "maxOccurs");
                        }
                        break;

                    case StandardNames.XSD_SEQUENCE:
                    case StandardNames.XSD_CHOICE:
                        break;

                    default:
                        illegalElement(child);
                        continue;
                }
                if (prior != null) {
                    mutuallyExclusive(child.getDisplayName(), prior.getDisplayName());
                }
                if (modelGroupParticle != null) {
                    mutuallyExclusiveElementAndAttribute(child.getDisplayName(), "ref");
                }
                prior = child;
            }
        }

        /// <summary>
        /// Runs only for top-level definitions. Each compositor child contributes its particle to
        /// the definition, and for a redefinition the definition is then chained to the group it
        /// redefines.
        /// </summary>
        public override void postValidate(SchemaCompiler compiler)
        {

            if (groupDeclaration == null) {
                return;
            }
            foreach (NodeInfo child in children()) {
                switch (child.getFingerprint()) {
                    case StandardNames.XSD_ALL:
                    case StandardNames.XSD_CHOICE:
                    case StandardNames.XSD_SEQUENCE: {
                        ModelGroupParticle particle = ((XSDCompositor)child).getModelGroupParticle();
                        groupDeclaration.addParticle(particle);
                        break;
                    }
                }
            }

            // handle redefinition, based on the recipe at
            // https://www.w3.org/TR/xmlschema11-1/#sec-redefinition-schema-schema-diffs

            if (isRedefinition) {

                PreparedSchema external = ((XSDRedefine)getParent()).getExternalSchema();
                PreparedSchema redefined = ((XSDRedefine)getParent()).getRedefinedSchema();

                if (external == null || redefined == null) {
                    return;
                    // no action taken if we failed to locate the redefined schema; an error message will already
                    // have been generated
                }

                // The original group is looked up by the same name in the external schema of the
                // enclosing xs:redefine.
                ModelGroupDefinition originalGroup = external.getGroup(groupDeclaration.getModelGroupName());
                if (originalGroup == null) {
                    error("Group " + Err.wrap(groupDeclaration.getName()) + " is not defined in the schema being redefined");
                    return;
                }

                // A group found in a different document only produces warning SXSD1016, and
                // processing continues.
                if (!((XSDRedefine)getParent()).getExternalSchemaDocumentURI().Equals(originalGroup.getSchemaDocumentURI())) {
                    compiler.warning("The redefined model group was found, but not in the schema document referenced by the " +
                                      "schemaLocation attribute of the containing <xs:redefine> element. This is not allowed " +
                                      "by the XSD specification. However, Saxon does not currently enforce this rule.",
                                      "SXSD1016", this);
                }

                // Each redefinition sits one level above the group it redefines; for example,
                // redefining a group at level 2 gives level 3.
                groupDeclaration.setRedefinitionLevel(originalGroup.getRedefinitionLevel() + 1);

                // Locate the non-redefined component within the redefined group, if there is one
                if (!patchUpSelfReferences(groupDeclaration.getParticles(), groupDeclaration.getModelGroupName(), originalGroup, false)) {
                    // Without a self-reference, the original group is kept only as the redefined
                    // definition; with one, patchUpSelfReferences has already registered it under
                    // a generated name.
                    groupDeclaration.setRedefinedModelGroupDefinition(originalGroup);
                }

                // The new definition is added to the redefined schema under the original name.
                redefined.addGroup(groupDeclaration);
            }
        }

        /// <summary>
        /// Walks the particles depth-first, descending into referenced groups, and looks for
        /// references to qName. found is carried across the recursive calls, so a second
        /// self-reference anywhere in the tree is reported. Returns whether any self-reference was
        /// found.
        /// </summary>
        private bool patchUpSelfReferences(IList<Particle> particles, StructuredQName qName, ModelGroupDefinition originalGroup, bool found) {

            PreparedSchema originalSchema = ((XSDRedefine)getParent()).getRedefinedSchema();

            bool localFound = found;

            foreach (Particle particle in particles) {
                if (particle is ModelGroupParticle &&
                    qName.Equals(particle.getTargetComponentName())) {
                    // particle references itself; patch it up
                    if (localFound) {
                        error("Redefined group " + Err.wrap(groupDeclaration.getName()) + " contains more than one reference to itself");
                    }
                    localFound = true;
                    ModelGroupParticle mgp = (ModelGroupParticle)particle;
                    // A self-reference must have minOccurs and maxOccurs both equal to 1; the
                    // errors are reported but patching continues.
                    if (mgp.getMinOccurs() != 1) {
                        error("Redefined group " + Err.wrap(groupDeclaration.getName()) + " must have minOccurs=1");
                    }
                    if (mgp.getMaxOccurs() != 1) {
                        error("Redefined group " + Err.wrap(groupDeclaration.getName()) + " must have maxOccurs=1");
                    }
                    NamespaceUri uri = getXSDSchemaElement().getTargetNamespace();
                    // The generated name joins the local part to the particle's hash code; for
                    // example, a reference to group g whose particle hashes to 4711 becomes g_4711
                    // in this document's target namespace. The particle and the original group
                    // both take this name, and the original group is registered in the redefined
                    // schema under it, so the reference now reaches the old content.
                    string localName = mgp.getTargetComponentName().getLocalPart() + "_" + mgp.GetHashCode();
                    StructuredQName lQName = new StructuredQName("", uri, localName);
                    mgp.setTargetComponentName(lQName);
                    originalGroup.setModelGroupName(lQName);

                    originalSchema.addGroup(originalGroup);
                } else if (particle is ModelGroupParticle) {
                    ModelGroup group;
                    // A referenced group that cannot be resolved is skipped rather than ending the
                    // walk.
                    try {
                        group = ((ModelGroupParticle)particle).getGroup();
                    } catch (MissingComponentException) {
                        continue;
                    }
                    localFound = patchUpSelfReferences(group.getParticles(), qName, originalGroup, localFound);
                }
            }
            
            return localFound;
        }
        
    }
}
