using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Represents a reference to an object (such as a type, element declaration, attribute declaration,
    /// group definition, attribute group definition, identity constraint, notation) within the schema.
    /// This general purpose class is subclassed in specific cases where extra information needs to be localized.
    /// Examples are the types on element declarations and attribute declarations, the base types on derived
    /// types, the content of element declarations.
    ///
    /// </summary>

    public class SimpleComponentReference : SchemaStructure, ComponentReference {

        private StructuredQName targetComponentName;
        /// <summary>
        /// The value -1 means "not yet computed". The fingerprint is allocated lazily from the name
        /// pool on first use.
        /// </summary>
        private int targetFingerprint = -1;
        private bool dangling = false;
        /*@Nullable*/ protected internal SchemaComponent target = null;
        protected internal int symbolSpace;


        /**
         * Typically used when the object is to be explicitly supplied a target
         * component subsequently.
         */
        protected internal SimpleComponentReference() {}

        /**
         * Typical constructor sets the symbol space and local name of the target component.
         * @param symbolSpace The symbol space where the target component is located.
         * @param name The target Component's name.
         * @param config the configuration
         */

        public SimpleComponentReference(int symbolSpace, StructuredQName name, EnterpriseConfiguration config) {
            setConfiguration(config);
            this.symbolSpace = symbolSpace;
            setTargetComponentName(name);
        }

        /**
         * Test whether resolution has been attempted
         * @return true if resolution has been attempted (successfully or unsuccessfully)
         */
        public virtual bool isResolved() {
            // A dangling reference still has a null target, so it is reported as unresolved here.
            return target != null;
        }

        /**
         * Set the name of the target component
         * @param name the name of the target of this reference, as a StructuredQName
         */
        public void setTargetComponentName(StructuredQName name)
        {
            targetComponentName = name;
        }

        /**
         * Get the name of the target component
         * @return the name of the target of this reference, as a StructuredQName
         */
        public StructuredQName getTargetComponentName()
        {
            return targetComponentName;
        }

        /**
         * Get the fingerprint of the name of the target componet
         * @return the fignerprint of the target name
         */
        public int getTargetFingerprint() {
            // Allocation uses the configuration, so setConfiguration must have been called before
            // this method.
            if (targetFingerprint == -1) {
                targetFingerprint = getConfiguration().getNamePool().allocateFingerprint(
                        targetComponentName.getNamespaceUri(), targetComponentName.getLocalPart());
            }
            return targetFingerprint;
        }

        /**
         * Get the symbol space in which the referenced component is to be found.
         * Normally this will be set once before resolution. However, some subclasses
         * allow the value to be reset.
         * @return The symbol space constant, which will be one of the SymbolSpace constants.
         */
        public virtual int getSymbolSpace() {
            return symbolSpace;
        }

        /**
         * Get the target component. For obvious reasons this is only permitted after resolution.
         * @return The resolved component (never null).
         */
        public virtual Saxon.Hej.type.SchemaComponent getTarget() {
            if (target == null) {
                throw new MissingComponentExceptionImpl(this);
            }
            return target;
        }

        /**
        * Supply the target explicitly, rather than resolving it
        * @param target the target component
        */

        public void setTarget(SchemaComponent target)
        {
            this.target = target;
        }

        /**
         * Resolve the target component. If the target cannot be found, the reference is marked as dangling.
         * @param compiler the schema compiler holding the schema in which the target is sought
         * @param fatal not used by this implementation
         */
        public virtual void tryToResolve(SchemaCompiler compiler, bool fatal) {

            // Once a reference is marked dangling, it is never looked up again.
            if (!dangling) {
                if (target == null) {
                    tryToResolve(compiler.getPreparedSchema());
                }
                if (target == null) {
                    dangling = true;
                }
            }
        }

        /// <summary>
        /// Try to resolve the target of this reference, that is, to identify and incorporate
        /// the referenced schema component
        /// </summary>
        /// <param name="schema">The apparent schema in which the target component is to be found.
        /// Not necessarily the schema in which the reference itself occurs.</param>
        private void tryToResolve(PreparedSchema schema) {
            // Only element and attribute references are resolved here. Any other symbol space
            // throws, so subclasses for other spaces must override tryToResolve.
            switch (symbolSpace) {
                case SymbolSpace.ELEMENT: {
                    target = (ElementDecl)schema.getElementDecl(getTargetComponentName());
                    return;
                }
                case SymbolSpace.ATTRIBUTE: {
                    target = (AttributeDecl)schema.getAttributeDecl(getTargetComponentName());
                    return;
                }
                default: {
                    throw new Saxon.Ejava.lang.IllegalStateException();
                }
            }
        }

        public bool isDangling() {
            return dangling;
        }

    }
}
