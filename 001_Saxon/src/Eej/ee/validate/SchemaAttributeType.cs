using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Ejava.util;


namespace Saxon.Eej.ee.validate
{
    /**
     * This class represents an item type that matches attribute nodes against
     * a specific attribute declaration in a schema, identified by the fingerprint of its
     * name. An item is accepted if it is an attribute node whose name exists in a schema
     * as an attribute declaration and whose type annotation is the same as (or derived from)
     * the type declared for that name in the schema.
     */

    public class SchemaAttributeType : XNodeType, SchemaNodeTest, NamedXNodePredicate
    {
        /// <summary>
        /// All state is taken from the declaration at construction and never changes afterwards.
        /// </summary>
        private readonly Configuration config;
        private readonly AttributeDecl declaration;
        private readonly SimpleType requiredType;
        private readonly PreparedSchema schema;

        /**
        * Create a schema attribute test
         * @param schema the schema containing the attribute declaration
         * @param attributeDecl the attribute declaration
        */

        public SchemaAttributeType(PreparedSchema schema, AttributeDecl attributeDecl)
        {
            config = attributeDecl.getConfiguration();
            declaration = attributeDecl;
            requiredType = attributeDecl.getType();
            this.schema = schema;
        }

        public Saxon.Hej.type.Schema getSchema()
        {
            return schema;
        }


        public override SchemaType getContentType()
        {
            return requiredType;
        }

        public override QNameTest getAllowedNodeNames()
        {
            // A new name test is built on every call.
            return new SpecificQNameTest(getNodeName(), config.getNamePool());
        }

        /**
        * Get the required name
        * @return the required name as a StructuredQName
        */

        public StructuredQName getNodeName()
        {
            return declaration.getComponentName();
        }

        public override int getRequiredFingerprint(int nodeKind)
        {
            // Only the attribute node kind has a required fingerprint. Any other kind gets -1.
            if (nodeKind == Type.ATTRIBUTE)
            {
                return declaration.getFingerprint();
            }
            else
            {
                return -1;
            }
        }

        /**
         * Get a UType indicating which kinds of items this ItemType can match.
         *
         * @return the smallest UType that subsumes the types that this ItemType can match.
         */

        public override UType getUType()
        {
            return UType.ATTRIBUTE;
        }

        /**
        * Get the node kind
        * @return the integer constant Type.ATTRIBUTE
        */

        public int getNodeKind()
        {
            return Type.ATTRIBUTE;
        }

        /**
        * Get the fingerprint required
        * @return the fingerprint of the required name
        */

        public int getRequiredFingerprint()
        {
            return declaration.getFingerprint();
        }

        /**
        * Get the matching name in the form of a QName
        * @return the matching name if there is one, else null.
        */

        public StructuredQName getMatchingNodeName()
        {
            return getNodeName();
        }

        /**
        * Ask whether this is a named node test (either kind of name, or a namespace test), or whether it
        * is a node-kind test.
        *
        *
        * @return false (unsure)
        */

        public bool isFingerprintSufficient()
        {
            // This is false because a matching name is not enough: matches() also checks the type
            // annotation.
            return false;
        }

        /**
        * Determine whether the ItemType matches a given item.
        *
        * @param item the item to be matched
        * @return true if the item matches the ItemType.
        */

        public override bool matches(Item item)
        {
            if (item is NodeInfo nodeInfo)
            {
                // Nodes with a fingerprint are compared by fingerprint, and others by namespace
                // URI and local name. Both paths require the annotation to be the declared type or
                // derived from it.
                if (nodeInfo.hasFingerprint())
                {
                    return nodeInfo.getNodeKind() == Type.ATTRIBUTE &&
                           nodeInfo.getFingerprint() == declaration.getFingerprint() &&
                           SchemaElementType.matchesAnnotation(requiredType, nodeInfo.getSchemaType(), config.getTypeHierarchy());
                }
                else
                {
                    return nodeInfo.getNodeKind() == Type.ATTRIBUTE &&
                           nodeInfo.getNamespaceUri().Equals(declaration.getTargetNamespace()) &&
                           nodeInfo.getLocalPart().Equals(declaration.getName()) &&
                           SchemaElementType.matchesAnnotation(requiredType, nodeInfo.getSchemaType(), config.getTypeHierarchy());
                }
            }
            return false;
        }

        /**
        * Determine the default priority to use if this ItemType is used as a match pattern.
        *
        * @return the default priority
        */

        public override double getDefaultPriority()
        {
            // This is the same default priority as for schema-element types.
            return 0.25;
        }

        /**
        * Get the primitive type corresponding to this item type. For example,
        * xs:decimal for xs:integer, node() for element(), and so on.
        *
        * @return the corresponding primitive type.
        */

        public override int getPrimitiveType()
        {
            return Type.ATTRIBUTE;
        }

        /**
        * Returns a string representation of the type.
        * <p>This is a Saxon defined notation that is not necessarily
        * recognized elsewhere.</p>
        * <p>Saxon uses this notation in particular in diagnostic
        * output, such as the output from <code>saxon:explain()</code>.</p>
        * <p>The format is schema-attribute(EQName)</p>
        *
        * @return a string representation of the type
        */

        public override string ToString()
        {
            return "schema-attribute(" + declaration.getComponentName().getEQName() + ")";
        }

        /**
        * Get a hash code for this item type
        * @return the hash code
        */

        public override int GetHashCode()
        {
            // The hash uses the declaration's fingerprint. This is consistent with Equals, which
            // compares declarations by reference and does not compare the schema.
            return declaration.getFingerprint();
        }

        /**
         * Test whether this NodeTest object is equal to another NodeTest
         * @param other the other NodeTest
         */

        public override bool Equals(object other)
        {
            return other is SchemaAttributeType && ((SchemaAttributeType)other).declaration == declaration;
        }

        /**
         * Get a character string that uniquely identifies this item type
         * @return a short code. The returned code must not conflict with the values returned
         * by the basic "alphaCode" method
         */

        public override string getBasicAlphaCode()
        {
            // This code must differ from the one used for schema-element types.
            return "NAS";
        }

        public override Optional<string> explainMismatch(Item item, TypeHierarchy th)
        {
            Optional<string> message = base.explainMismatch(item, th);
            if (message.isPresent())
            {
                return message;
            }
            // The cast assumes the base check has already reported any item that is not a node.
            NodeInfo node = (NodeInfo)item;
            StructuredQName qName = node.getQName();
            // The name is compared as a StructuredQName rather than by fingerprint.
            if (!declaration.getComponentName().Equals(qName))
            {
                return Optional<string>.of("The supplied attribute has the wrong name");
            }
            else if (!SchemaElementType.matchesAnnotation(requiredType, node.getSchemaType(), config.getTypeHierarchy()))
            {
                // An xs:untypedAtomic annotation is reported as an unvalidated attribute rather
                // than as a type mismatch.
                if (node.getSchemaType() == BuiltInAtomicType.UNTYPED_ATOMIC)
                {
                    return Optional<string>.of("The supplied attribute has not been schema-validated");
                }
                else
                {
                    return Optional<string>.of("The supplied attribute has a non-matching type annotation (" + node.getSchemaType().getDisplayName() + ")");
                }
            }
            // The result is empty when both the name and the annotation match.
            return Optional<string>.empty();
        }
    }

}
