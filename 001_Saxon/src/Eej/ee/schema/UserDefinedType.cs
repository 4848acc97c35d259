using System;
using Saxon.Ejava.lang;
using Numeric = Saxon.Ejava.lang.Long;

using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using static Saxon.Hej.type.SchemaType;
using Saxon.Hej.value;

using Err=Saxon.Hej.trans.Err;
using Whitespace=Saxon.Hej.value.Whitespace;

using Saxon.Eej.config;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Base for user-defined simple and complex types. Holds the name, the base type reference, the
    /// derivation method and the "final" flags, and builds readable descriptions for anonymous
    /// types.
    /// </summary>
    public abstract class UserDefinedType
    : SchemaStructure, UserSchemaComponent, SchemaType
    {
        /**
         * Create a user-defined SimpleType or ComplexType
         */

        protected internal int finalProhibitions;
    
        /// <summary>
        /// A type with no explicit derivation method reports restriction.
        /// </summary>
        private int derivation = DERIVATION_RESTRICTION;
        private TypeReference baseTypeReference;     // reference to the base TypeDefinition

        /// <summary>
        /// The fingerprint and the qName are set together by setTypeName; -1 marks a type with no
        /// name.
        /// </summary>
        private int fingerprint = -1;      // -1 means anonymous
        /// <summary>
        /// Cached result of getDepth; -1 means it has not been computed yet.
        /// </summary>
        private int depth = -1;
        /// <summary>
        /// Only meaningful when containingDeclarationName is set; getDescription uses it to choose
        /// between "element " and "attribute ".
        /// </summary>
        private bool containingDeclarationIsElementNode = true;
        private StructuredQName containingDeclarationName;
        private StructuredQName qName;

        /**
         * Create an UserDefinedType
         */

        public UserDefinedType() {}

        /**
         * Get the local name of this type. This includes anonymous types, which are
         * given a system-generated name.
         */

        public String getName()
        {
            return getTypeName().getLocalPart();
        }

        /**
         * Return the target namespace of this SimpleType
         *
         * @return the namespace URI of the type. For a built-in type, return the conventional URI (<b>not</b> the
         * xs:anyType namespace)
         */
        public NamespaceUri getTargetNamespace()
        {
            return getTypeName().getNamespaceUri();
        }

        /**
         * Get name code, which encodes the name as an integer
         *
         * @return integer code representing the name, or -1 for an anonymous type
         * @since 8.4
         */

        public int getFingerprint()
        {
            return fingerprint;
        }

        /**
         * Get the fully qualified name of the type, unless it is anonymous
         */

        public StructuredQName getTypeName()
        {
            return qName;
        }

        virtual /*@Nullable*/ public StructuredQName getStructuredQName()
        {
            return qName;
        }

        public virtual /*@Nullable*/ String getEQName()
        {
            return null;
        }


        /**
         * Test whether this is an anonymous type
         * @return true if this type has no name
         */

        public bool isAnonymousType()
        {
            // A type can have a fingerprint and still count as anonymous when its name is in the
            // anonymous namespace, which holds the system-generated names.
            return fingerprint == -1 || getTargetNamespace().Equals(NamespaceUri.ANONYMOUS); 
        }

        /**
         * Set the name of the Schema component
         */

        public void setTypeName(StructuredQName name, int fingerprint)
        {
            qName = name;
            this.fingerprint = fingerprint;
        }

        /**
         * Get the reference to the base type
         *
         * @return the reference to the base type

         */

        public TypeReference getBaseTypeReference()
        {
            return baseTypeReference;
        }

        /**
         * Get the fingerprint of the base type of this type
         * @return the fingerprint of the base type, or -1 if there is no base type reference
         */

        public int getBaseTypeFingerprint()
        {
            // -1 is returned both when there is no base reference and when the target fingerprint
            // is itself -1.
            return (baseTypeReference != null ? baseTypeReference.getTargetFingerprint() : -1);
        }

        /**
         * Get display name of the type for use in diagnostics
         *
         * @return the qualified name of the type (or some representation of it if it is anonymous)
         */

        public String getDisplayName()
        {
            return getTypeName().getDisplayName();
        }

        /**
         * Test whether this is a complex type
         *
         * @return true if this type is a complex type
         */
        public bool isComplexType()
        {
            return !isSimpleType();
        }

        /**
         * Get the block property
         *
         * @return the blocked derivations; always 0 here
         */
        public virtual int getBlock()
        {
            return 0;
        }

        /**
         * Get the NamePool used for the fingerprints in this type annotation
         */

        public NamePool getNamePool()
        {
            return getConfiguration().getNamePool();
        }

        /**
         * Get the base type (the type from which this one is derived)
         * @return the base type; xs:anySimpleType or xs:anyType if no base type reference is set
         * @throws IllegalStateException if the type is not fully defined
         */
        /*@Nullable*/ public SchemaType getBaseType()
        {
            // A missing base reference defaults to the root of the matching hierarchy:
            // xs:anySimpleType for simple types and xs:anyType for complex ones.
            if (baseTypeReference == null)
            {
                return isSimpleType() ? Saxon.Hej.type.AnySimpleType.INSTANCE :
                        Saxon.Hej.type.AnyType.INSTANCE;
            }
            else
            {
                try
                {
                    return (SchemaType)baseTypeReference.getTarget();
                }
                catch (MissingComponentException e)
                {
                    // An unresolved base type reference here means the schema is not fully built,
                    // so it is reported as a state error rather than a checked exception.
                    throw new Saxon.Ejava.lang.IllegalStateException(e);
                }
            }
        }

        /**
         * Set the base type reference.
         * @param baseType the base type
         */
        public void setBaseTypeReference(TypeReference baseType)
        {
            baseTypeReference = baseType;
        }

        /**
         * Get the method of derivation (restriction, extension, union, list).
         * For the ur-type return DERIVATION_RESTRICTION
         */

        public int getDerivationMethod()
        {
            return derivation;
        }

        /**
         * Test whether a given type derivation is allowed
         *
         * @param derivation the type of derivation, as a bit fingerprint
         * @return true if this type can be derived using the specified derivation method
         */

        public bool allowsDerivation(int derivation)
        {
            // Bitwise test: any bit shared between the argument and finalProhibitions blocks the
            // derivation. For example, finalProhibitions = 0b0110 blocks 0b0010 but allows 0b0001.
            return (finalProhibitions & derivation) == 0;
        }

        /**
         * Get the "final" property, which defines methods of derivation that are not allowed
         *
         * @return a bit fingerprint that identifies the suppressed methods of derivation
         *         (extension, restriction, union, or list)
         */

        public int getFinalProhibitions()
        {
            return finalProhibitions;
        }

        /**
         * Set the derivation method, from its name
         */

        public void setDerivationMethodName(String method)
        {
            switch (method)
            {
            case "restriction":
                derivation = DERIVATION_RESTRICTION;
                break;
            case "union":
                derivation = DERIVATION_UNION;
                break;
            case "list":
                derivation = DERIVATION_LIST;
                break;
            case "extension":
                derivation = DERIVATION_EXTENSION;
                break;
            default:
                // Any name other than the four listed is rejected, including a differently cased
                // name.
                throw new SchemaException("Unknown derivation method: " + method);
            }
        }

        /**
         * Set the derivation method, by setting a set of flags that contain a bit for the permissible
         * kinds of derivation
         */

        public void setDerivationMethod(int method)
        {
            // The value is stored as given, without checking it against the named constants.
            derivation = method;
        }


        public void setFinalProhibitions(int finalValue)
        {
            finalProhibitions = finalValue;
        }

        /**
         * Check that this type is validly derived from a given type,
         * following the rules of Schema Part 2, Section 4.2.6.
         *
         * @param type  the proposed base type
         * @param block the derivations that are blocked by the relevant element declaration
         * @throws SchemaException if the derivation is not allowed
         */

        public virtual void checkTypeDerivationIsOK(/*@NotNull*/ SchemaType type, int block)
        {
           // The cast assumes this is a complex type; simple types are expected to override this
           // method.
           ee.schema.UserComplexType.checkTypeDerivation(
                   (ComplexType)this, type, block);
        }

        /**
         * Set the location of this type in the schema source document
         *
         * @param declarationName the QName of a construct whose declaration includes an anonymous type,
         *                e.g. an element or attribute. The value is null if this type is a top-level type
         * @param isElement  true if the declaration is for an element, false if it is for an attribute
         */
        public void setContainingDeclaration(StructuredQName declarationName, bool isElement)
        {
            containingDeclarationName = declarationName;
            containingDeclarationIsElementNode = isElement;
        }

        /**
         * Get description for diagnostics: this is the type name, except that anonymous
         * types are given a more meaningful identification
         *
         * @return a descriptive name for the type
         */
        public virtual String getDescription()
        {
            int fp = getFingerprint();
            NamePool pool = getNamePool();
            // A named type is described by its EQName. For anonymous types it falls back to the
            // containing element or attribute, then to the source location, then to the name pool.
            if (fp != -1 && !getTypeName().hasURI(NamespaceUri.ANONYMOUS))
            {
                return getTypeName().getEQName();
            }
            else if (containingDeclarationName != null)
            {
                return "of " + (containingDeclarationIsElementNode ? "element " : "attribute ")
                        + containingDeclarationName.getDisplayName();
            }
            else
            {
                String systemId = getSystemId();
                if (systemId == null)
                {
                    // With no system ID this falls back to the pool entry for fp, which may be -1
                    // at this point.
                    return pool.getEQName(fp);
                }
                else
                {
                    // Only the last path segment is kept. For example, "a/b/s.xsd" at line 12
                    // gives "at s.xsd#12".
                    int sli = systemId.LastIndexOf('/');
                    String leaf = sli < 0 ? systemId : systemId.Substring(sli + 1);
                    return "at " + leaf + "#" + getLineNumber();
                }
            }
        }

        public override String ToString()
        {
            return (isComplexType() ? "ComplexType " : "SimpleType ") + getDescription();
        }

        /**
         * Get the QName of the construct whose declaration included an anonymous type.
         * If none, return null.
         *
         * @return the QName of the construct (for example, an element or attribute) whose
         * definition included this type, if the type is anonymous
         */

        /*@Nullable*/
        public StructuredQName getContainingDeclarationName()
        {
            return containingDeclarationName;
        }

        /**
         * Ask whether the declaration is known to be an element
         *
         * @return true if this is declared as a type of an element; false if it is the type of an attribute
         */
        public bool containingDeclarationIsElement()
        {
            return containingDeclarationIsElementNode;
        }


        /**
         * Determine whether this type is the same as another type.
         *
         * @param other the other type
         * @return true if the other type is the same type as this
         */

        public bool isSameType(SchemaType other)
        {
            // Equal fingerprints are not enough between two user-defined types: two anonymous
            // types both have fingerprint -1, so their source location must also match.
            if (this == other)
            {
                return true;
            }
            else if (other is UserDefinedType)
            {
                UserDefinedType userOther = (UserDefinedType)other;
                return getFingerprint() == other.getFingerprint() &&
                        hasSameLocation(userOther);
            }
            else
            {
                return getFingerprint() == other.getFingerprint();
            }
        }

        /**
         * Compare two URIs for equality. At least one must be non-null.
         */

        /*@Contract("null,_ -> false; _,null -> false;")*/
        public static bool isSameURI (/*@Nullable*/ String s1, /*@Nullable*/ String s2)
        {
            // Null never matches, not even null against null, because of the contract annotation
            // above.
            if (s1 == null || s2 == null)
            {
                return false;
            }
            if (s1.Equals(s2))
            {
                return true;
            }
            // Normalization is applied only after a cheap exact match fails, so two different
            // spellings of the same URI still compare as equal.
            s1 = DocumentKey.normalizeURI(s1);
            s2 = DocumentKey.normalizeURI(s2);
            return s1.Equals(s2);
        }

        public int getDepth()
        {
            // The depth is computed once and then cached, so it assumes the base type chain does
            // not change afterwards.
            if (depth >= 0)
            {
                return depth;
            }

            SchemaType baseType = getBaseType();
            if (!(baseType is UserDefinedType))
            {
                // A type derived directly from a built-in type has depth 0.
                return depth = 0;
            }
            int d = -1;
            SchemaType st = this;
            // The depth counts user-defined ancestors and stops at the first non-user-defined
            // type. The counter stops the loop after about 100 steps so that a circular base chain
            // cannot loop forever. For example, A to B to a built-in type gives 1.
            while (st is UserDefinedType && d++ < 100)
            {
                st = st.getBaseType();
            }
            return depth = d;
        }

        public abstract bool isSimpleType();

        public abstract bool isAtomicType();

        public abstract void analyzeContentExpression(Expression arg1, int arg2, Schema arg3);

        public abstract AtomicSequence atomize(NodeInfo arg1);

        public abstract bool isIdType();

        public abstract bool isIdRefType();
    }
}
