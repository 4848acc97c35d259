/*
 * Builds the fixed schema for the XML namespace in one static call. It declares four attributes,
 * lang, space, base and id, and adds the two simple types that lang and space need. Each type and
 * declaration is created, named through a name-pool fingerprint and added to a single-namespace
 * schema, which is returned. References to types built here get their target set directly, while
 * the other references carry only a fingerprint. The SchemaCompiler is used only to merge the
 * enumeration facets of the space type.
 */
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.type;
using SchemaException = Saxon.Hej.type.SchemaException;


namespace Saxon.Eej.ee.schema.sdoc {

    /// <summary>
    /// Class containing the components of the pre-defined schema for the http://www.w3.org/XML/1998/namespace namespace
    /// </summary>
    public class XMLNamespaceSchema
    {

        /// <summary>
        /// Construct the schema definition for the XML namespace
        /// </summary>
        /// <param name="config">the Saxon Configuration</param>
        /// <returns>a PreparedSchema object containing the definitions for the xml namespace</returns>
        public static PreparedSchema buildSchema(EnterpriseConfiguration config)
        {
            // The compiler is used only by mergeEnumerationFacets further down; nothing else is
            // compiled with it.
            SchemaCompiler compiler = new SchemaCompiler(config);

            SingleNamespaceSchema schema = new SingleNamespaceSchema(config, NamespaceUri.XML);

            // Define the xml:lang attribute

            IList<TypeReference> memberTypes = new List<TypeReference>(2);
            // The union's first member is referenced by fingerprint 555 alone, with no target set
            // here.
            memberTypes.Add(new TypeReference(555, config, null));
            UserAtomicType patternType = new UserAtomicType(config);
            // patternType restricts the type with fingerprint 513 and is named by fingerprint 391;
            // the same fingerprint is reused for the reference that points back at it.
            int fp = 391;
            patternType.setBaseTypeReference(new TypeReference(513, config, null));
            patternType.setTypeName(config.getNamePool().getStructuredQName(fp), fp);
            schema.addType(patternType);
            IList<Facet> facets = new List<Facet>(1);
            LengthFacet lengthFacet = new LengthFacet();
            // A length facet of 0 leaves only zero-length values in patternType, so the union
            // accepts either a value of its first member or an empty value.
            lengthFacet.setNumericValue(0);
            facets.Add(lengthFacet);
            patternType.setFacetList(facets);
            TypeReference typeRef = new TypeReference(fp, config, null);
            // Setting the target ties this reference to the type object built above.
            typeRef.setTarget(patternType);
            memberTypes.Add(typeRef);
            UserUnionType userType = new UserUnionType(config);
            userType.setMemberTypeReferences(memberTypes);
            userType.setTypeName(StandardNames.getStructuredQName(389), 389);
            schema.addType(userType);
            AttributeDecl attDec = new AttributeDecl((EnterpriseConfiguration)schema.getConfiguration(), true);
            attDec.setAttributeName(new StructuredQName("xml", NamespaceUri.XML, "lang"));
            attDec.setSimpleType(userType);
            schema.addAttributeDecl(attDec);


            // Define the xml:space attribute

            UserAtomicType anotherPatternType = new UserAtomicType(config);
            anotherPatternType.setBaseTypeReference(new TypeReference(559, config, null));
            anotherPatternType.setTypeName(StandardNames.getStructuredQName(390), 390);
            // A fresh list holds the two enumeration values, so the list already given to
            // patternType is left untouched.
            facets = new List<Facet>(1);
            EnumerationFacet enumFacet = new EnumerationFacet();
            enumFacet.setValue("default");
            EnumerationFacet enumFacet2 = new EnumerationFacet();
            enumFacet2.setValue("preserve");
            facets.Add(enumFacet);
            facets.Add(enumFacet2);
            anotherPatternType.setFacetList(facets);
            try
            {
                // Merges the two enumeration facets just set on the type. Any SchemaException here
                // is rethrown as AssertionError, so callers of buildSchema never receive a schema
                // error from it.
                anotherPatternType.mergeEnumerationFacets(compiler);
            }
            catch (SchemaException err)
            {
                throw new AssertionError(err.Message);
            }
            schema.addType(anotherPatternType);
            AttributeDecl attDec2 = new AttributeDecl((EnterpriseConfiguration)schema.getConfiguration(), true);
            attDec2.setAttributeName(StandardNames.getStructuredQName(386));
            attDec2.setSimpleType(anotherPatternType);
            schema.addAttributeDecl(attDec2);


            // Define the xml:base attribute

            AttributeDecl attDec3 = new AttributeDecl((EnterpriseConfiguration)schema.getConfiguration(), true);
            attDec3.setAttributeName(StandardNames.getStructuredQName(385));
            // The last two declarations use built-in atomic types directly, so no user type is
            // added to the schema for them.
            attDec3.setSimpleType(BuiltInAtomicType.ANY_URI);
            schema.addAttributeDecl(attDec3);

            // Define the xml:id attribute

            AttributeDecl attDec4 = new AttributeDecl((EnterpriseConfiguration)schema.getConfiguration(), true);
            attDec4.setAttributeName(StandardNames.getStructuredQName(388));
            attDec4.setSimpleType(BuiltInAtomicType.ID);
            schema.addAttributeDecl(attDec4);

            return schema;
        }


    }

}
