/*
 * Represents a reference by name to an attribute group. The reference stays unresolved until
 * tryToResolve finds the name in the prepared schema, unless the second constructor supplies the
 * group directly. When the compiler allows dangling references, a missing group is replaced by an
 * empty placeholder, and the dangling flag then stops further resolution attempts. Once the
 * reference is resolved, the containing AttributeGroupDecl reaches the group through getTarget and
 * getAttributeWildcard, both of which throw while it is unresolved. fixup checks the reference and
 * runs the XSD 1.0 cycle walk.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// XSD 1.1 attribute group reference (<xs:attributeGroup/>).
    /// </summary>
    public sealed class AttributeGroupReference : SchemaStructure
    , ComponentReference {
        /// <summary>
        /// Name of the referenced group as written in the reference.
        /// </summary>
        private StructuredQName qName;
        /// <summary>
        /// Resolved group; null until resolution.
        /// </summary>
        private AttributeGroupDecl target;
        /// <summary>
        /// Set once a placeholder group has been substituted, after which tryToResolve does
        /// nothing.
        /// </summary>
        private bool dangling;


        public AttributeGroupReference(EnterpriseConfiguration config, StructuredQName target) {
            setConfiguration(config);
            setTargetComponentName(target);
        }

        /// <summary>
        /// Creates an already-resolved reference and takes its name from the group.
        /// </summary>
        public AttributeGroupReference(EnterpriseConfiguration config, AttributeGroupDecl target) {
            setConfiguration(config);
            this.target = target;
            dangling = false;
            setTargetComponentName(target.getAttributeGroupName());
        }

        public bool isResolved()   {
            return target != null;
        }

        public bool isDangling() {
            return dangling;
        }

        public int getSymbolSpace() {
            return 805;
        }

        public void setTargetComponentName(StructuredQName target) {
            qName = target;
        }

        public StructuredQName getTargetComponentName() {
            return qName;
        }

        /// <summary>
        /// Returns null when the target is already on the caller's stack, which ends a cycle.
        /// Otherwise the target computes its wildcard and pushes itself onto the stack.
        /// </summary>
        internal AttributeWildcard getAttributeWildcard(Stack<AttributeGroupDecl> stack) {
            if (target == null) {
                throw new MissingComponentExceptionImpl(this);
            }
            if (stack.Contains(target)) {
                return null;
            }
            return target.getAttributeWildcard(stack);
        }

        public override bool fixup(SchemaCompiler compiler) {
            if (PreparedSchema.validateReference(this, compiler, false) == null) {
                setFixupStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            lookForCycles(new Stack<SchemaComponent>(), compiler); // test here not in validate()
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            setValidationStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /// <summary>
        /// For a reference that still needs fixup, the fixup result is copied into both statuses. A
        /// reference already fixed up is invalid only if that fixup failed.
        /// </summary>
        public override bool validate(SchemaCompiler compiler){
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED) {
                if (fixup(compiler)) {
                    setFixupStatus(SchemaValidationStatus.VALIDATED);
                    setValidationStatus(SchemaValidationStatus.VALIDATED);
                    return true;
                } else {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    setValidationStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
            } else if (getFixupStatus() == SchemaValidationStatus.INVALID) {
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            setValidationStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /// <summary>
        /// Follows the cycle by looking the name up in the prepared schema rather than using the
        /// resolved target, so it also works before tryToResolve. An unknown or null name ends the
        /// walk without error.
        /// </summary>
        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler) {
            if (compiler.getLanguageVersion() == Configuration.XSD11) {
                return;
            }
            try {
                if (references.Contains(this)) {
                    throw new SchemaException("The definition of attribute group " + Err.wrap(getTargetComponentName().getDisplayName()) + " is circular");
                }
                StructuredQName target = getTargetComponentName();
                if (target == null) {
                    return;
                }
                AttributeGroupDecl actg = compiler.getPreparedSchema().getAttributeGroup(target);
                if (actg != null) {
                    references.Push(this);
                    ((AttributeGroupDecl)actg).lookForCycles(references, compiler);
                    references.Pop();
                }
            } catch (SchemaException) {
                // The target name is replaced by the standard invalid name before the exception is
                // rethrown, so later calls to getTargetComponentName return that name instead of
                // the circular one.
                setTargetComponentName(StandardNames.SQ_XS_INVALID_NAME);
                throw;
            }
        }

        /// <summary>
        /// A missing group produces warning SXSD1000 and an empty placeholder group with the
        /// reference's name when dangling references are allowed. Otherwise it throws
        /// SchemaException.
        /// </summary>
        public void tryToResolve(SchemaCompiler compiler, bool fatal) {
            if (!dangling) {
                PreparedSchema ss = compiler.getPreparedSchema();
                if (target == null) {
                    target = ss.getAttributeGroup(getTargetComponentName());
                }
                if (target == null) {
                    if (compiler.isAllowDanglingReferences()) {
                        compiler.warning("Unknown attribute group " + qName.getEQName() + " (substituting an empty attribute group)", "SXSD1000", this);
                        dangling = true;
                        target = new AttributeGroupDecl(compiler.getConfiguration());
                        target.addAttributeGroupReference(this);
                        target.setAttributeGroupName(qName);
                    } else {
                        throw new SchemaException("Unknown attribute group " + qName.getEQName(), this);
                    }
                }
            }
        }

        /// <summary>
        /// Throws while the reference is unresolved instead of returning null.
        /// </summary>
        public SchemaComponent getTarget() {
            if (target == null) {
                throw new MissingComponentExceptionImpl(this);
            }
            return target;
        }

        public override void elaborate(SchemaCompiler compiler) {
            // No action
        }

        /// <summary>
        /// This reference offers no accessor function, so any call throws.
        /// </summary>
        public override FunctionItem getComponentAsFunction() {
            throw new UnsupportedOperationException();
        }
    }
}
