/*
 * Compiles an xs:attributeGroup element: at top level a named AttributeGroupDecl, and elsewhere an
 * AttributeGroupReference that names its target. prepareAttributes builds one of the two objects;
 * validate checks the children, either against a small state table or as annotation-only for a
 * reference. postValidate collects the attribute uses, wildcards and nested group references from
 * the child elements into the declaration. When the parent is xs:redefine, postValidate also
 * renames references that point back to the group itself so that they reach the original group. It
 * then registers the new group in the redefined schema with a redefinition level one above the
 * group it replaces.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.tree.linked;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * This class represents an xs:attributeGroup element in the schema
     */
    public class XSDAttributeGroup : SchemaElement
    {
        /// <summary>
        /// Set when the parent element is an xs:redefine; postValidate then runs the redefinition
        /// logic.
        /// </summary>
        private bool isRedefinition;
        private AttributeGroupDecl attributeGroupDecl;
        /// <summary>
        /// Only one of attributeGroupDecl and attributeGroupReference is built, chosen by
        /// isTopLevel; isRef marks which.
        /// </summary>
        private AttributeGroupReference attributeGroupReference;
        private bool isRef;

        public XSDAttributeGroup()
        {
        }

        protected internal override void prepareAttributes()
        {
            isRedefinition = getParent() is XSDRedefine;

            AttributeMap atts = attributes();
            if (isTopLevel())
            {
                string[] topAtts = new string[] {"id", "name"};
                allowAttributes(atts, topAtts);
                requireAttribute(atts, "name");
                // A missing or unparseable name stops processing here, before processId, and
                // leaves attributeGroupDecl null; every later step checks for that null.
                string nameAtt = atts.getValue(NamespaceUri.NULL, "name");
                if (nameAtt == null)
                {
                    return;
                }

                StructuredQName nameQName;
                try
                {
                    nameQName = getComponentName(nameAtt, 1);
                }
                catch (SchemaException e)
                {
                    error(e.Message);
                    return;
                }

                attributeGroupDecl = new AttributeGroupDecl((EnterpriseConfiguration)getConfiguration());
                attributeGroupDecl.setLocator(this);
                attributeGroupDecl.setAttributeGroupName(nameQName);
                // The parent's system ID is recorded so checkImmediateRedefinition can compare the
                // schema document a group came from.
                attributeGroupDecl.setSchemaDocumentURI(getParent().getSystemId());
            }
            else
            {
                string[] localAtts = new string[] {"id", "ref"};
                allowAttributes(atts, localAtts);
                requireAttribute(atts, "ref");
                string refAtt = atts.getValue(NamespaceUri.NULL, "ref");
                if (refAtt == null)
                {
                    return;
                }

                StructuredQName refQName;
                try
                {
                    refQName = getComponentName(refAtt, 0);
                }
                catch (SchemaException e)
                {
                    error(e.Message);
                    return;
                }

                isRef = true;
                attributeGroupReference =
                    new AttributeGroupReference((EnterpriseConfiguration)getConfiguration(), refQName);
                attributeGroupReference.setLocator(this);
            }

            processId();
        }

        public bool isReference()
        {
            return isRef;
        }

        public AttributeGroupDecl getAttributeGroupDecl()
        {
            return attributeGroupDecl;
        }

        public AttributeGroupReference getAttributeGroupReference()
        {
            return attributeGroupReference;
        }

        public override void validate(SchemaCompiler compiler)
        {
            if (isRef)
            {
                // the contents of an xs:attributeGroup reference should be an xs:annotation
                checkOnlyChildIsAnnotation();
            }
            else
            {
                // Each state accepts any number of attribute and group children, but after
                // anyAttribute (state 1) nothing more may follow; isFinalState accepts every
                // state, so no child is required.
                checkContentModel(stateTerms, stateTargets, false);
            }
        }

        /// <summary>
        /// Every state is accepting, so an empty group or one that stops after any child is valid.
        /// </summary>
        protected internal override bool isFinalState(int state)
        {
            return true;
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            foreach (NodeInfo node in children())
            {
                string ln = node.getLocalPart();

                if ("anyAttribute".Equals(ln))
                {
                    AttributeWildcard wild = ((XSDAnyAttribute)node).getWildcard();
                    if (attributeGroupDecl != null)
                    {
                        attributeGroupDecl.setAnyAttribute(wild);
                    }
                }
                else if ("attribute".Equals(ln))
                {
                    // A use is added only when a declaration exists. A prohibited use triggers
                    // warning SXSD1015 and is left out of the group, though it is still linked to
                    // the group.
                    AttributeUse use = ((XSDAttribute)node).getAttributeUse();
                    if (attributeGroupDecl != null && use != null)
                    {
                        use.setContainingAttributeGroupDecl(attributeGroupDecl);
                        if (use.isProhibited())
                        {
                            compiler.warning(
                                "Specifying use='prohibited' within an attribute group has no effect", "SXSD1015", this);
                        }
                        else
                        {
                            attributeGroupDecl.addAttributeUse(use);
                        }
                    }
                }
                else if ("attributeGroup".Equals(ln))
                {
                    AttributeGroupReference gr =
                        ((XSDAttributeGroup)node).getAttributeGroupReference();
                    if (attributeGroupDecl != null)
                    {
                        attributeGroupDecl.addAttributeGroupReference(gr);
                    }
                }
                else if ("annotation".Equals(ln))
                {
                    // no action
                }
            }


            // Redefinition step: gives up silently if either schema could not be loaded, reports a
            // ref used as a redefinition, and stops if no declaration was built.
            if (isRedefinition)
            {
                SingleNamespaceSchema other = ((XSDRedefine)getParent()).getExternalSchema();
                SingleNamespaceSchema redefined = ((XSDRedefine)getParent()).getRedefinedSchema();
                if (other == null || redefined == null)
                {
                    // can't locate the schema documents
                    return;
                }

                if (isRef)
                {
                    error("An attribute group redefinition must not be a reference");
                }

                if (attributeGroupDecl == null)
                {
                    // the declaration could not be created; the error is already reported
                    return;
                }

                // Starts with found set to null, so the result is null unless the new group refers
                // to itself.
                AttributeGroupDecl original = patchUpSelfReferences(
                    attributeGroupDecl.getLocalAttributeGroupReferences(),
                    attributeGroupDecl.getAttributeGroupName(),
                    null, compiler);

                // With a self-reference, the renamed original sets the level. Without one, the
                // group of the same name in the external schema is linked as the one being
                // redefined and must exist.
                if (original != null)
                {
                    attributeGroupDecl.setRedefinitionLevel(original.getRedefinitionLevel() + 1);
                    checkImmediateRedefinition(original, compiler);
                }
                else
                {
                    AttributeGroupDecl outer = other.getAttributeGroup(attributeGroupDecl.getAttributeGroupName());
                    if (outer == null)
                    {
                        error(
                        "Attribute group " + Err.wrap(attributeGroupDecl.getDisplayName()) + " is not defined in the schema being redefined");
                        return;
                    }

                    attributeGroupDecl.setRedefinedAttributeGroupDecl(outer);
                    attributeGroupDecl.setRedefinitionLevel(outer.getRedefinitionLevel() + 1);
                }

                redefined.addAttributeGroup(attributeGroupDecl);
            }
        }


        /// <summary>
        /// Scans references for any that target the group's own name. Each match is renamed to
        /// localName + "_" + the reference's hash code. The original group of that name is fetched
        /// from the external schema, given the same new name, and added to the redefined schema, so
        /// the new group includes the old one under a fresh name. It then recurses into the
        /// original's own references with found set, so a second self-reference is reported as an
        /// error. The return value is the renamed original, or null if there is none or it is
        /// missing.
        /// </summary>
        private AttributeGroupDecl patchUpSelfReferences(IList<AttributeGroupReference> references,
                                                         StructuredQName name,
                                                         AttributeGroupDecl found,
                                                         SchemaCompiler compiler)
        {
            getSchema();
            PreparedSchema redefinedSchema = ((XSDRedefine)getParent()).getRedefinedSchema();
            PreparedSchema outerSchema = ((XSDRedefine)getParent()).getExternalSchema();
            AttributeGroupDecl result = found;
            foreach (AttributeGroupReference r in references)
            {
                if (r.getTargetComponentName().Equals(name))
                {
                    if (result != null)
                    {
                        error("Redefined attribute group " + Err.wrap(name.getDisplayName()) + " contains more than one reference to itself");
                    }

                    NamespaceUri uri = getXSDSchemaElement().getTargetNamespace();
                    string newLocalName = r.getTargetComponentName().getLocalPart() + "_" + r
                        .GetHashCode();
                    StructuredQName newName = new StructuredQName("", uri, newLocalName);
                    result = outerSchema.getAttributeGroup(name);
                    if (result == null)
                    {
                        error(
                            "Attribute group " + Err.wrap(name.getDisplayName()) + " is not defined in the schema being redefined");
                        return null;
                    }

                    checkImmediateRedefinition(result, compiler);

                    r.setTargetComponentName(newName);
                    result.setAttributeGroupName(newName);
                    redefinedSchema.addAttributeGroup(result);
                    result = patchUpSelfReferences(result.getLocalAttributeGroupReferences(), name, result, compiler);
                }
            }

            return result;
        }

        /// <summary>
        /// Emits warning SXSD1016, and never an error, when the group being replaced came from a
        /// schema document other than the one named by the enclosing xs:redefine.
        /// </summary>
        private void checkImmediateRedefinition(AttributeGroupDecl founf, SchemaCompiler compiler)
        {
            if (!((XSDRedefine)getParent()).getExternalSchemaDocumentURI().Equals(founf.getSchemaDocumentURI()))
            {
                compiler.warning(
                    "The redefined attribute group was found, but not in the schema document referenced by the schemaLocation attribute of the containing <xs:redefine> element. This is not allowed by the XSD specification. However, Saxon does not currently enforce this rule.", "SXSD1016", this);
            }
        }

        /// <summary>
        /// State table for checkContentModel: stateTerms[s][i] is a child fingerprint accepted in
        /// state s, and stateTargets[s][i] is the state it moves to. The two numeric terms share
        /// transitions, both returning to state 2, while anyAttribute moves to state 1, which
        /// accepts nothing further. An annotation is accepted only first. For example, annotation,
        /// then a numeric term, then anyAttribute goes 0 to 3 to 2 to 1.
        /// </summary>
        private static readonly int[] state0terms = new int[] {StandardNames.XS_ANY_ATTRIBUTE, 584, 585, StandardNames.XS_ANNOTATION };
        private static readonly int[] state0targets = new int[] {1, 2, 2, 3 };
        private static readonly int[] state1terms = new int[]{};
        private static readonly int[] state1targets = new int[]{};
        private static readonly int[] state2terms = new int[] {StandardNames.XS_ANY_ATTRIBUTE, 584, 585 };
        private static readonly int[] state2targets = new int[] {1, 2, 2 };
        private static readonly int[] state3terms = new int[] {StandardNames.XS_ANY_ATTRIBUTE, 584, 585 };
        private static readonly int[] state3targets = new int[] {1, 2, 2 };
        private static readonly int[][] stateTerms = new int[][] {state0terms, state1terms, state2terms, state3terms };

        private static readonly int[][] stateTargets =
            new int[][] {state0targets, state1targets, state2targets, state3targets };
    }
}
