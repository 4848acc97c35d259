using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.str;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// This class represents a reference to a SimpleType or a ComplexType,
    /// as text in a SchemaDocument, as formal parameters on element declarations, or as the result type
    /// of function declarations in XTSE
    /// </summary>

    public class TypeReference : SchemaStructure, ComponentReference
    {

        private readonly StructuredQName qName;
        private readonly int fingerprint;
        private bool dangling = false;
        private SchemaType target;

        // target can be any kind of SchemaType (simple or complex). When the target is requested
        // and it is a SimpleTypeDefinition, it is replaced by the corresponding working UserSimpleType

        /**
         * Create a type reference that refers by name. This may be a reference to a built-in type
         * or to a named user-defined type; the name must be resolved before validation time
         *
         * @param fingerprint   the fingerprint of the name of the type referenced
         * @param config the configuration
         * @param locator describes the location in the schema source code of the type reference
         */

        public TypeReference(int fingerprint, EnterpriseConfiguration config, SourceLocator locator) {
            this.fingerprint = fingerprint;
            qName = config.getNamePool().getStructuredQName(fingerprint);
            if (locator != null) {
                setLocator(locator);
            }
            // Fingerprints below 1024 name built-in types. These are bound at once, so they never
            // need resolving.
            if (fingerprint < 1024) {
                setTarget(BuiltInType.getSchemaType(fingerprint));
            }
            setConfiguration(config);
        }

        /**
         * Create a type reference that refers to a type by providing the actual type. This will be for anonymous
         * types, or when the type is a built-in type
         *
         * @param type   the type being referenced
         * @param config the configuration
         * @param locator describes the location in the schema source code of something
         */

        public TypeReference(SchemaType type, EnterpriseConfiguration config, SourceLocator locator) {
            fingerprint = type.getFingerprint();
            qName = type.getStructuredQName();
            target = type;
            dangling = false;
            if (locator != null) {
                setLocator(locator);
            }
            setConfiguration(config);
        }

        public bool isResolved()
        {
            return target != null;
        }

        public void setTarget(SchemaType target)
        {
            this.target = target;
        }

        /**
         * Get the fingerprint of the name of the type referenced
         */

        public int getTargetFingerprint() {
            return fingerprint;
        }

        /**
         * Get the target name of this component
         *
         * @return null if the target is an anonymous type
         * @since Saxon 8.5
         */

        public StructuredQName getTargetComponentName() {
            return qName;
        }

        public bool isDangling() {
            return dangling;
        }

        public int getSymbolSpace() {
            return SymbolSpace.TYPE;
        }


        /**
         * Ask whether the target type is anonymous
         * @return true if the target type has an anonymous name
         */

        public bool isAnonymousType() {
            // The fingerprint test excludes built-in types, whose fingerprints are below 1024.
            return getTargetFingerprint() > 1023
                    && getTargetComponentName().hasURI(NamespaceUri.ANONYMOUS);
        }


        /**
         * Get the referenced type
         *
         * @return the referenced type
         */

        public SchemaComponent getTarget()
        {
            // A SimpleTypeDefinition target is replaced by its working type the first time it is
            // read, and the replacement is kept. If there is no working type yet, the definition
            // is returned as it is.
            if (target is SimpleTypeDefinition) {
                UserSimpleType ust = ((SimpleTypeDefinition)target).getWorkingType();
                if (ust != null) {
                    target = ust;
                }
            }
            return target;
        }

        /**
         * Resolve any forward reference to a named type defined in the same module
         */

        public void tryToResolve(SchemaCompiler compiler, bool fatal)
        {
            if (!dangling)
            {
                if (target == null)
                {
                    target = compiler.getPreparedSchema().getType(qName);
                }
                if (target == null)
                {
                    // When dangling references are allowed and the lookup is not fatal, the target
                    // becomes the error type with a warning. Otherwise an error is reported and
                    // the target stays null.
                    if (compiler.isAllowDanglingReferences() && !fatal)
                    {
                        dangling = true;
                        compiler.warning("Unknown type " + qName.getEQName() + " (substituting xs:error)", "SXSD1008", this);
                        target = ErrorType.getInstance();
                        return;
                    }
                    dangling = true;
                    compiler.error("Unknown type " + qName.getEQName(), this);
                }
            }
        }


    }
}
