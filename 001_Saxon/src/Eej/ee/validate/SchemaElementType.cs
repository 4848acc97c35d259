using System.Collections.Generic;
using System.Linq;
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
using Saxon.Hej.z;
using NodeName = Saxon.Hej.om.NodeName;

namespace Saxon.Eej.ee.validate
{

    /**
     * This class represents an item type that matches element nodes against
     * a specific element declaration in a schema, identified by the fingerprint of its
     * name. Along with the element name, the schema defines its type and the set of
     * permitted substituted element names. An item is accepted if it is an
     * element node whose name exists in a schema as an element declaration, and
     * has a type annotation that is suitable for the element declared in the element
     * declaration
     */

    public class SchemaElementType : XNodeType, SchemaNodeTest
    {
        private readonly PreparedSchema schema;
        private readonly ElementDecl head;
        private readonly IntHashMap<ElementDecl> groupByFingerprint;
        private readonly Dictionary<NodeName, ElementDecl> groupByName;

        /**
        * Create a schema element test
        * @param schema the schema containing the element declaration
        * @param element the element declaration at the head of the substitution group
        */

        public SchemaElementType(PreparedSchema schema, ElementDecl element)
        {
            this.head = element;
            this.schema = schema;
            // Abstract members are left out of both maps, so an element whose name belongs only to
            // an abstract declaration never matches. The capacity still counts all members,
            // abstract ones included.
            ICollection<ElementDecl> elements = schema.getSubstitutionGroupMembers(element);
            groupByFingerprint = new IntHashMap<ElementDecl>(elements.Count);
            groupByName = new Dictionary<NodeName, ElementDecl>(elements.Count);

            foreach (ElementDecl member in elements)
            {
                if (!member.isAbstract())
                {
                    groupByFingerprint.put(member.getFingerprint(), member);
                    // The key carries an empty prefix together with the member's namespace and
                    // local name.
                    groupByName[new FingerprintedQName("", member.getTargetNamespace(), member.getName())] = member;
                }
            }
        }

        private QNameTest makeQNameTest()
        {
            // One name test is built for each non-abstract member of the group.
            var nameTests = new List<QNameTest>();
            NamePool pool = head.getConfiguration().getNamePool();

            foreach (NodeName p in groupByName.Keys)
            {
                nameTests.Add(new SpecificQNameTest(p.getStructuredQName(), pool, p.obtainFingerprint(pool)));
            }

            // A single member gives its own test; otherwise a union is built. When every member is
            // abstract, that union is over no names.
            if (nameTests.Count == 1)
            {
                return nameTests[0];
            }
            else
            {
                return new UnionQNameTest(nameTests);
            }

        }

        public override QNameTest getAllowedNodeNames()
        {
            // The name test is rebuilt on every call.
            return makeQNameTest();
        }

        public override int getRequiredFingerprint(int nodeKind)
        {
            // A required fingerprint is offered only when the group has exactly one non-abstract
            // member. Otherwise -1 tells callers the name alone cannot select the node.
            if (nodeKind == Type.ELEMENT && groupByName.Count == 1)
            {
                return groupByName.Values.First().getFingerprint();
            }
            else
            {
                return -1;
            }
        }

        /**
         * Get the element declaration at the head of the substitution group
         *
         * @return the element declaration
         */

        public ElementDecl getElementDeclaration()
        {
            return head;
        }

        /**
         * Get the schema to which this element test relates
         *
         * @return the schema
         */

        public Saxon.Hej.type.Schema getSchema()
        {
            return schema;
        }

        /**
        * Get the name of the head of the substitution group
        * @return the name as a StructuredQName
        */

        public StructuredQName getNodeName()
        {
            return head.getComponentName();
        }

        /**
         *  Get a UType indicating which kinds of items this ItemType can match.
         *
         * @return the smallest UType that subsumes the types that this ItemType can match.
         */

        public override UType getUType()
        {
            return UType.ELEMENT;
        }

        /**
        * Determine whether the ItemType matches a given item.
        *
        * @param item the item to be tested
        * @return true if the item is an element node that matches the QNameTest defined
         * by this ItemType
         */

        public override bool matches(Item item)
        {
            if (item is NodeInfo nodeInfo)
            {
                if (nodeInfo.getNodeKind() != Type.ELEMENT)
                {
                    return false;
                }
                // This is null when the node's name is not a non-abstract member of the group.
                ElementDecl decl = groupByName.GetValueOrDefault(NameOfNode.makeName(nodeInfo));
                try
                {
                    // A nilled element matches only if its own member declaration is nillable. Its
                    // annotation is tested against that member's type, not the head's.
                    return (decl != null) &&
                        (!nodeInfo.isNilled() || decl.isNillable()) &&
                            matchesAnnotation(decl.getType(), nodeInfo.getSchemaType(),
                                              decl.getConfiguration().getTypeHierarchy());

                }
                catch (MissingComponentException)
                {
                    // A declaration that depends on a missing schema component makes the node fail
                    // to match instead of raising an error.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static bool matchesAnnotation(SchemaType required, SchemaType actual, TypeHierarchy th)
        {
            // xs:anyType accepts every annotation. It is recognised either by its fingerprint or
            // as the AnyType instance.
            if (required.getFingerprint() == StandardNames.XS_ANY_TYPE)
            {
                return true;
            }
            else if (AnyType.INSTANCE.Equals(required))
            {
                return true;
            }
            // Otherwise the required type must be the same as the actual annotation or subsume it.
            Affinity r = Subsumption.schemaTypeRelationship(required, actual);
            return r == Affinity.SAME_TYPE || r == Affinity.SUBSUMES;
        }

        /**
        * Determine the default priority to use if this ItemType is used as a match pattern.
        *
        * @return the default priority
        */

        public override double getDefaultPriority()
        {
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
            return Type.ELEMENT;
        }

        /**
        * Get the content type allowed by this NodeTest (that is, the type annotation of the matched nodes).
        * @return the type declared for the head of the substitution group
        */

        public override SchemaType getContentType()
        {
            return head.getType();
        }

        /**
        * Get the nillability of the head node of the substitution group.
        * @return true if the head node is nillable
        */

        public override bool isNillable()
        {
            return head.isNillable();
        }

        /**
         * Get the nillability of a particular member of the substitution group.
         * @param fingerprint fingerprint of the member of the substitution group
         * @return true if the element with that name is nillable; if the element does not
         * belong to the substitution group, the nillability of the head
         */

        public bool isNillable(int fingerprint)
        {
            ElementDecl decl = groupByFingerprint.get(fingerprint);
            // A fingerprint outside the non-abstract group falls back to the head's nillability.
            return decl != null ? decl.isNillable() : isNillable();
        }

        /**
         * Get the name of the head of the substitution group
         *
         * @return the required fingerprint
         */

        public int getHeadFingerprint()
        {
            return head.getFingerprint();
        }

        /**
        * Returns a string representation of the type.
        * <p>This is a Saxon defined notation that is not necessarily
        * recognized elsewhere.</p>
        * <p>Saxon uses this notation in particular in diagnostic
        * output, such as the output from <code>saxon:explain()</code>.</p>
        * <p>The format for a schema element name is schema-element(EQName).</p>
        *
        * @return a representation of the schema element type as a string
        */

        public override string ToString()
        {
            return "schema-element(" + head.getComponentName().getEQName() + ")";
        }

        /**
        * Get a hash code for this item type
        * @return the hash code
        */

        public override int GetHashCode()
        {
            // Hash and equality use only the head declaration, so two tests on the same head are
            // equal whatever schema they came from.
            return head.getFingerprint();
        }

        /**
         * Test whether this NodeTest object is equal to another NodeTest
         * @param other the other NodeTest
         */

        public override bool Equals(object other)
        {
            return other is SchemaElementType && ((SchemaElementType)other).head == head;
        }

        /**
         * Get a character string that uniquely identifies this item type
         * @return a short code. The returned code must not conflict with the values returned
         * by the basic "alphaCode" method
         */

        public override string getBasicAlphaCode()
        {
            // This code must differ from the one used for schema-attribute types.
            return "NES";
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
            NodeName name = NameOfNode.makeName(node);

            try
            {
                // This is the same lookup as in matches(), so abstract members are absent here
                // too.
                ElementDecl decl = groupByName.GetValueOrDefault(name);
                if (decl == null)
                {
                    return Optional<string>.of("The supplied element is not in the substitution group of element " + head.getDisplayName());
                }
                else if (!matchesAnnotation(decl.getType(), node.getSchemaType(), th))
                {
                    // Elements use Untyped, not xs:untypedAtomic, to mark a node that has not been
                    // validated.
                    if (node.getSchemaType() == Untyped.INSTANCE)
                    {
                        return Optional<string>.of("The supplied element has not been schema-validated");
                    }
                    else
                    {
                        return Optional<string>.of("The type annotation of the supplied element (" + decl.getType().getDescription() +
                                    ") does not match the type for the global element declaration in the schema");
                    }
                }
            }
            catch (MissingComponentException) {
                // A missing schema component gives no explanation, just as matches() then returns
                // false.
                return Optional<string>.empty();
            }

            return Optional<string>.empty();
        }
    }

}
