/*
 * Handles xs:union by adding member types to the containing simple type definition from two
 * sources. prepareAttributes marks the derivation as union and turns each name in memberTypes into
 * a TypeReference. validate counts inline simpleType children on top of those and requires at
 * least one member in total. postValidate then appends a reference for each inline simpleType, so
 * attribute members always come before inline ones.
 */
using Saxon.Hej;
using System;
using Saxon.Hej.tree.linked;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.util;
namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDUnion : SchemaElement
    {
        private SimpleTypeDefinition typeDefinition;
        /// <summary>
        /// Counts members from both memberTypes and inline simpleType children; it is filled in
        /// prepareAttributes before validate adds to it.
        /// </summary>
        private int numberOfMemberTypes = 0;


        public XSDUnion()
        {
        }


        protected internal override void prepareAttributes()
        {
            typeDefinition = getContainingSimpleType();
            AttributeMap atts = attributes();
            String[] permitted = { "id", "memberTypes" };
            allowAttributes(atts, permitted);
            processId();

            typeDefinition.setDerivationMethodName("union");
            String memberTypes = atts.getValue(NamespaceUri.NULL, "memberTypes");
            processMemberTypes(memberTypes);
        }


        public override void validate(SchemaCompiler compiler)
        {
            // Allowed children are one annotation, placed before any simpleType, and any number of
            // simpleType elements; anything else is reported.
            bool foundAnnotation = false;
            bool foundSimpleType = false;
            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();
                if (fp == StandardNames.XS_ANNOTATION) {
                    if (foundAnnotation) {
                        duplicateElement("annotation");
                    }
                    if (foundSimpleType) {
                        mustBeFirstElement("annotation");
                    }
                    foundAnnotation = true;
                } else if (fp == StandardNames.XS_SIMPLE_TYPE) {
                    foundSimpleType = true;
                    numberOfMemberTypes++;
                } else {
                    illegalElement(child);
                }
            }
            // For example, memberTypes="xs:int xs:string" with no children leaves the count at 2
            // and passes.
            if (numberOfMemberTypes == 0) {
                String msg = "A union type must have at least one member type";
                error(msg);
            }
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            foreach (NodeInfo child in children())
            {
                if (child.getFingerprint() == StandardNames.XS_SIMPLE_TYPE) {
                    SimpleTypeDefinition type = ((XSDSimpleType) child).getSimpleTypeDefinition();
                    // Unlike the memberTypes references, each inline reference is given its target
                    // directly and is located at the child element.
                    TypeReference typeRef = new TypeReference(((XSDSimpleType) child).getSimpleTypeDefinition().getFingerprint(), compiler.getConfiguration(), child);
                    typeRef.setTarget(type);
                    typeDefinition.addMemberType(typeRef);
                }
            }
        }

        private void processMemberTypes(String memberTypes)
        {
            // A missing or empty attribute adds no members.
            if (memberTypes == null || memberTypes.Length == 0) {
                return;
            }
            // Names are split on spaces, tabs, carriage returns and newlines, with the separators
            // dropped.
            StringTokenizer st = new StringTokenizer(memberTypes, " \t\n\r", false);
            while (st.hasMoreTokens())
            {
                String memberType = st.nextToken();
                int typeCode;
                try {
                    typeCode = getFingerprint(memberType, 0);
                } catch (SchemaException e) {
                    error(e.Message);
                    // An unresolvable name stops processing of the remaining names, so later
                    // members in the list are not added.
                    break;
                }
                // The two duration types draw a warning, and only in XSD 1.0 mode. The generic
                // types below warn in 1.0 and are errors in 1.1. In every case the member is still
                // added and counted.
                if (typeCode == StandardNames.XS_DAY_TIME_DURATION || typeCode == StandardNames.XS_YEAR_MONTH_DURATION) {
                    if (getConfiguration().getXsdVersion() == Configuration.XSD10) {
                        warning("Type " + memberType + " is recognized by Saxon but is not interoperable");
                    }
                } else if (typeCode == StandardNames.XS_ANY_SIMPLE_TYPE ||
                        typeCode == StandardNames.XS_ANY_ATOMIC_TYPE ||
                        typeCode == StandardNames.XS_NOTATION ||
                        typeCode == StandardNames.XS_UNTYPED_ATOMIC ||
                        typeCode == StandardNames.XS_UNTYPED) {
                    if (getConfiguration().getXsdVersion() == Configuration.XSD10) {
                        warning("In XSD 1.0, type " + memberType + " cannot be used as a member type of a union");
                    } else {
                        error("In XSD 1.1, type " + memberType + " cannot be used as a member type of a union");
                    }
                }
                TypeReference typeRef = new TypeReference(typeCode, typeDefinition.getConfiguration(), this);
                typeDefinition.addMemberType(typeRef);
                numberOfMemberTypes++;
            }
        }
    }
}
