/*
 * Builds, in memory, a schema for the fn namespace that describes three XML shapes: the
 * analyze-string result, the XML form of JSON, and the XML form of CSV. buildSchema creates one
 * SingleNamespaceSchema, and the three add methods fill it in turn. Each add method uses the
 * private make helpers, which share the configuration and name pool, to build global element
 * declarations, complex types and particles that point at one another. Only after everything has
 * been added is the schema passed to a SchemaCompiler, which compiles it and builds its automata.
 * Element declaration IDs come from a static counter shared by every instance, so they keep rising
 * across builds.
 */
using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc;

/// <summary>
/// Defines the schema document for the fn namespace, which is a generated one rather than a master document
/// in resources/schema
/// </summary>
public class FnNamespaceSchema {

    // Used to allocate element declaration IDs.
    private static int elementDeclarationId = 1;

    /// <summary>
    /// Configuration handed to every schema component that this class creates.
    /// </summary>
    private readonly EnterpriseConfiguration config;
    /// <summary>
    /// Name pool from the configuration, used to allocate fingerprints for attribute names and for
    /// the finiteNumberType name.
    /// </summary>
    private readonly NamePool pool;

    public FnNamespaceSchema(EnterpriseConfiguration config) {
        this.config = config;
        pool = config.getNamePool();
    }

    /// <summary>
    /// All declarations and types must be added before compile runs, because the compiler works on
    /// the references the add methods wire together. A SchemaException is rethrown as an
    /// AssertionError rather than returned to the caller, so a failure here stops the build
    /// outright.
    /// </summary>
    public PreparedSchema buildSchema() {
        var schema = new SingleNamespaceSchema(config, NamespaceUri.FN);
        addAnalyzeStringSchema(schema);
        addJsonToXmlSchema(schema);
        addCsvToXmlSchema(schema);

        // The compiler is used only for its effect on the prepared schema; the same schema object
        // it was given is what gets returned.
        var node = new SchemaCompiler(config);
        try {
            node.setPreparedSchema(schema);
            node.compile();
            node.makeAllAutomata();
        } catch (SchemaException e) {
            throw new AssertionError("Schema for FN namespace is deemed invalid", e);
        }
        return schema;
    }

    /// <summary>
    /// All five global declarations are created first so that the types built below can give them
    /// particles. The non-match declaration gets xs:string directly, and each of the other four
    /// gets its own complex type through makeComplexTypeOfElement.
    /// </summary>
    private void addAnalyzeStringSchema(SingleNamespaceSchema schema) {
        var eleDecl = makeGlobalElementDecl(schema, "analyze-string-result");
        schema.addElementDecl(eleDecl);
        var match = makeGlobalElementDecl(schema, "match");
        schema.addElementDecl(match);
        var nonMatch = makeGlobalElementDecl(schema, "non-match");
        nonMatch.setTypeReference(
                new TypeReference(
                        BuiltInAtomicType.STRING,
                        config,
                        Loc.NONE));
        schema.addElementDecl(nonMatch);
        var group = makeGlobalElementDecl(schema, "group");
        schema.addElementDecl(group);
        var lookaheadGroup = makeGlobalElementDecl(schema, "lookahead-group");
        schema.addElementDecl(lookaheadGroup);

        var result = makeComplexTypeOfElement(eleDecl, "analyze-string-result-type");
        result.setVariety(ComplexVariety.MIXED);
        var resultGroup =
                makeChoiceModelGroup(
                        makeElementParticle(match, 1, 1),
                        makeElementParticle(nonMatch, 1, 1));
        // Passing true makes the choice occur zero to unbounded times, so the result may hold any
        // number of match and non-match children in any order, mixed with text, or none at all.
        result.setParticle(makeModelGroupParticle(resultGroup, true));
        schema.addType(result);

        var matchType = makeComplexTypeOfElement(match, "match-type");
        matchType.setVariety(ComplexVariety.MIXED);
        var matchGroup =
                makeSequenceModelGroup(
                        makeElementParticle(group, 0, -1),
                        makeElementParticle(lookaheadGroup, 0, -1));
        // Unlike the result type, this sequence is not made repeating, so within a match all group
        // children must come before any lookahead-group children.
        matchType.setParticle(makeModelGroupParticle(matchGroup, false));
        schema.addType(matchType);

        var groupType = makeComplexTypeOfElement(group, "group-type");
        groupType.setVariety(ComplexVariety.MIXED);
        // The group particle targets the group declaration itself, so groups can nest to any depth
        // with mixed text between them. Each group also needs a positive-integer nr attribute.
        groupType.setParticle(makeElementParticle(group, 0, -1));
        var nrAttribute = makeAttributeUse(
                "nr",
                BuiltInAtomicType.POSITIVE_INTEGER,
                Optionality.REQUIRED);
        groupType.addAttributeUse(nrAttribute);
        schema.addType(groupType);

        var lookaheadType = makeComplexTypeOfElement(lookaheadGroup, "lookahead-group-type");
        // Lookahead-group has empty content and three required attributes. Each makeAttributeUse
        // call builds a new attribute declaration, so this nr is separate from the one on
        // group-type.
        lookaheadType.setVariety(ComplexVariety.EMPTY);
        lookaheadType.addAttributeUse(
                makeAttributeUse(
                        "nr",
                        BuiltInAtomicType.POSITIVE_INTEGER,
                        Optionality.REQUIRED));
        lookaheadType.addAttributeUse(
                makeAttributeUse(
                        "value",
                        BuiltInAtomicType.STRING,
                        Optionality.REQUIRED));
        lookaheadType.addAttributeUse(
                makeAttributeUse(
                        "position",
                        BuiltInAtomicType.POSITIVE_INTEGER,
                        Optionality.REQUIRED));
        schema.addType(lookaheadType);
    }

    private void addJsonToXmlSchema(SingleNamespaceSchema schema) {
        var mapElem = makeGlobalElementDecl(schema, "map");
        var unique = new Unique();
        unique.setConstraintName(NamespaceUri.FN.qName("unique-key"));
        // The selector's text "*" is paired with a compiled form built by hand: a child-axis
        // element expression, and a pattern for an element whose parent is the anchor, which is
        // the map being checked. The two forms must describe the same selection.
        var mapSelector = new IdentitySelector("*");
        mapSelector.setNamespaceContext(NamespaceMap.emptyMap());
        mapSelector.setXPathDefaultNamespace(NamespaceUri.NULL);
        mapSelector.setSelectExpression(new AxisExpression(AxisInfo.CHILD, NodeKindType.ELEMENT));
        mapSelector.setSelection(
                new AncestorQualifiedPattern(
                        new NodeTestPattern(NodeKindType.ELEMENT),
                        AnchorPattern.getInstance(),
                        AxisInfo.PARENT));
        unique.setSelector(mapSelector);
        // Each field is built in the same way as the selector: its text, an attribute-axis
        // expression for the named no-namespace attribute, and a pattern for that attribute whose
        // parent is the anchored element.
        var uniqueField = new IdentityField("@key");
        uniqueField.setNamespaceContext(NamespaceMap.emptyMap());
        uniqueField.setXPathDefaultNamespace(NamespaceUri.NULL);
        var keyNT = NamedXNodeType.make(Type.ATTRIBUTE, NamespaceUri.NULL, "key", config);
        uniqueField.setSelectExpression(new AxisExpression(AxisInfo.ATTRIBUTE, keyNT));
        uniqueField.setSelection(
                new AncestorQualifiedPattern(
                        new NodeTestPattern(keyNT),
                        AnchorPattern.getInstance(),
                        AxisInfo.PARENT));
        unique.addField(uniqueField);
        var uniqueField2 = new IdentityField("@escaped-key");
        uniqueField2.setNamespaceContext(NamespaceMap.emptyMap());
        uniqueField2.setXPathDefaultNamespace(NamespaceUri.NULL);
        var escapedKeyNT = NamedXNodeType.make(Type.ATTRIBUTE, NamespaceUri.NULL, "escaped-key", config);
        uniqueField2.setSelectExpression(new AxisExpression(AxisInfo.ATTRIBUTE, escapedKeyNT));

        uniqueField2.setSelection(
                new AncestorQualifiedPattern(
                        new NodeTestPattern(escapedKeyNT),
                        AnchorPattern.getInstance(),
                        AxisInfo.PARENT));
        unique.addField(uniqueField2);
        // The constraint is wrapped in a reference because element declarations hold identity
        // constraints through references.
        var uniqueConstraint = new IdentityConstraintReference();

        uniqueConstraint.setTarget(unique);
        mapElem.addIdentityConstraint(uniqueConstraint);
        schema.addElementDecl(mapElem);

        // Declarations for the other five JSON kinds; their types are attached further down, once
        // the types exist.
        var arrayElem = makeGlobalElementDecl(schema, "array");
        schema.addElementDecl(arrayElem);
        var stringElem = makeGlobalElementDecl(schema, "string");
        schema.addElementDecl(stringElem);
        var numberElem = makeGlobalElementDecl(schema, "number");
        schema.addElementDecl(numberElem);
        var booleanElem = makeGlobalElementDecl(schema, "boolean");
        schema.addElementDecl(booleanElem);
        var nullElem = makeGlobalElementDecl(schema, "null");
        schema.addElementDecl(nullElem);

        // Null has empty content, but the wildcard still lets it carry attributes from namespaces
        // other than fn.
        var nullType = makeComplexTypeOfElement(nullElem, "nullType");
        nullType.setVariety(ComplexVariety.EMPTY);
        addAttributeWildcard(nullType);
        schema.addType(nullType);

        var booleanType = makeSimpleContentExtensionType("booleanType", BuiltInAtomicType.BOOLEAN);
        schema.addType(booleanType);
        booleanElem.setTypeReference(new TypeReference(booleanType, config, Loc.NONE));

        var stringType = makeSimpleContentExtensionType("stringType", BuiltInAtomicType.STRING);
        var escapedAttributeUse = makeAttributeUse(
                "escaped",
                BuiltInAtomicType.BOOLEAN,
                Optionality.OPTIONAL);
        booleanType.addAttributeUse(escapedAttributeUse);
        schema.addType(stringType);
        stringElem.setTypeReference(new TypeReference(stringType, config, Loc.NONE));

        // A restriction of xs:double with exclusive bounds at negative and positive infinity. For
        // example, 1.5E300 lies strictly between the bounds and is accepted, while INF equals the
        // upper bound and is rejected.
        var finiteNumberType = new UserAtomicType(config);
        // The fingerprint and the structured name both come from the pool, so the type's name and
        // fingerprint agree.
        int fingerprint = pool.allocateFingerprint(NamespaceUri.FN, "finiteNumberType");
        finiteNumberType.setTypeName(pool.getStructuredQName(fingerprint), fingerprint);
        finiteNumberType.setBaseTypeReference(new TypeReference(BuiltInAtomicType.DOUBLE, config, Loc.NONE));
        finiteNumberType.setDerivationMethod(SchemaType.DERIVATION_RESTRICTION);
        finiteNumberType.addFacet(new MinExclusiveFacet().withRequiredValue(new DoubleValue(double.NegativeInfinity)));
        finiteNumberType.addFacet(new MaxExclusiveFacet().withRequiredValue(new DoubleValue(double.PositiveInfinity)));
        schema.addType(finiteNumberType);
        var numberType = makeSimpleContentExtensionType("numberType", finiteNumberType);
        schema.addType(numberType);
        numberElem.setTypeReference(new TypeReference(numberType, config, Loc.NONE));

        // An array holds a repeating choice over the six global declarations, so its children may
        // be any JSON kind, in any number and order. Because these are the global declarations,
        // children of an array need no key attribute.
        var arrayType = makeComplexTypeOfElement(arrayElem, "arrayType");
        arrayType.setVariety(ComplexVariety.ELEMENT_ONLY);
        var arrayGroup =
                makeChoiceModelGroup(
                        makeElementParticle(mapElem, 1, 1),
                        makeElementParticle(arrayElem, 1, 1),
                        makeElementParticle(stringElem, 1, 1),
                        makeElementParticle(numberElem, 1, 1),
                        makeElementParticle(booleanElem, 1, 1),
                        makeElementParticle(nullElem, 1, 1));
        arrayType.setParticle(makeModelGroupParticle(arrayGroup, true));
        addAttributeWildcard(arrayType);
        arrayElem.setTypeReference(new TypeReference(arrayType, config, Loc.NONE));

        schema.addType(arrayType);

        // Key is a required string; escaped-key is an optional boolean whose default is the string
        // "false". They are collected in key-group so that every within-map type can pull both in
        // through one reference.
        var keyAttUse = makeAttributeUse("key", BuiltInAtomicType.STRING, Optionality.REQUIRED);
        var escapedKeyAttUse = makeAttributeUse("escaped-key", BuiltInAtomicType.BOOLEAN, Optionality.OPTIONAL);
        escapedKeyAttUse.setValueConstraint(new ValueConstraint(ValueConstraint.Variety.DEFAULT, new Twine8("false")));
        var keyAttGroup = new AttributeGroupDecl(config);
        keyAttGroup.setAttributeGroupName(NamespaceUri.FN.qName("key-group"));
        keyAttGroup.addAttributeUse(keyAttUse);
        keyAttGroup.addAttributeUse(escapedKeyAttUse);
        schema.addAttributeGroup(keyAttGroup);

        var mapType = makeComplexTypeOfElement(mapElem, "mapType");
        // The variety must be set here, before the extensions below, because
        // extendWithKeyAttribute copies the base type's variety at the moment it is called. The
        // particle of mapType is filled in only at the end, because its content uses
        // mapWithinMapType, which extends mapType itself.
        mapType.setVariety(ComplexVariety.ELEMENT_ONLY);

        var mapWithinMapType = extendWithKeyAttribute(mapType, "mapWithinMapType", keyAttGroup);
        schema.addType(mapWithinMapType);
        var arrayWithinMapType = extendWithKeyAttribute(arrayType, "arrayWithinMapType", keyAttGroup);
        schema.addType(arrayWithinMapType);
        var stringWithinMapType = extendWithKeyAttribute(stringType, "stringWithinMapType", keyAttGroup);
        schema.addType(stringWithinMapType);
        var numberWithinMapType = extendWithKeyAttribute(numberType, "numberWithinMapType", keyAttGroup);
        schema.addType(numberWithinMapType);
        var booleanWithinMapType = extendWithKeyAttribute(booleanType, "booleanWithinMapType", keyAttGroup);
        schema.addType(booleanWithinMapType);
        // Null within a map is built directly on the default xs:anyType base instead of extending
        // nullType. It gets empty content and the key group, and no wildcard is added to it here.
        var nullWithinMapType = makeComplexType("nullWithinMapType");
        nullWithinMapType.setVariety(ComplexVariety.EMPTY);
        nullWithinMapType.addAttributeGroupReference(new AttributeGroupReference(config, keyAttGroup));
        schema.addType(nullWithinMapType);

        mapType.setVariety(ComplexVariety.ELEMENT_ONLY);
        // A second constraint, unique-key-2, is built for maps nested inside a map. Its selector
        // is any child element and its only field is @key.
        var withinMapSelector = new IdentitySelector("*");
        withinMapSelector.setXPathDefaultNamespace(NamespaceUri.NULL);
        withinMapSelector.setNamespaceContext(NamespaceMap.emptyMap());
        var withinMapKeyField = new IdentityField("@key");
        withinMapKeyField.setXPathDefaultNamespace(NamespaceUri.NULL);
        withinMapKeyField.setNamespaceContext(NamespaceMap.emptyMap());
        var withinMapUnique = new Unique();
        withinMapUnique.setConstraintName(NamespaceUri.FN.qName("unique-key-2"));
        withinMapUnique.setSelector(withinMapSelector);
        withinMapUnique.addField(withinMapKeyField);

        var constraintRef = new IdentityConstraintReference();
        constraintRef.setTarget(withinMapUnique);

        // Children of a map are local declarations with the same fn names, typed by the within-map
        // types, so each child must carry a key. Only the nested map declaration gets the
        // unique-key-2 constraint.
        var mapParticle = makeLocalElementParticle("map", mapWithinMapType, 1, 1);
        mapParticle.getDeclaration().addIdentityConstraint(constraintRef);
        var mapWithinMapGroup = makeChoiceModelGroup(
                mapParticle,
                makeLocalElementParticle("array", arrayWithinMapType, 1, 1),
                makeLocalElementParticle("string", stringWithinMapType, 1, 1),
                makeLocalElementParticle("number", numberWithinMapType, 1, 1),
                makeLocalElementParticle("boolean", booleanWithinMapType, 1, 1),
                makeLocalElementParticle("null", nullWithinMapType, 1, 1));
        // The repeating choice lets a map hold any number of keyed children of any kind; the outer
        // global map keeps the unique-key constraint added above.
        mapType.setParticle(makeModelGroupParticle(mapWithinMapGroup, true));
        addAttributeWildcard(mapType);
        schema.addType(mapType);
    }

    /// <summary>
    /// The result is csv, which holds an optional columns followed by exactly one rows; columns
    /// holds any number of column, rows any number of row, and row any number of field.
    /// Declarations are built from the innermost outwards, so each type's particle targets a
    /// declaration that already exists.
    /// </summary>
    private void addCsvToXmlSchema(PreparedSchema schema) {
        var columnType = makeSimpleContentExtensionType("columnTypeName", BuiltInAtomicType.STRING);
        schema.addType(columnType);
        var column = makeGlobalElementDecl(schema, "column");
        column.setTypeReference(new TypeReference(columnType, config, Loc.NONE));
        schema.addElementDecl(column);
        var fieldType = makeComplexType("fieldType");
        // A field has simple content that extends columnTypeName, so it keeps that type's
        // attribute wildcard and adds one optional column attribute.
        fieldType.setVariety(ComplexVariety.SIMPLE);
        fieldType.setBaseTypeReference(new TypeReference(columnType, config, Loc.NONE));
        fieldType.setDerivationMethod(SchemaType.DERIVATION_EXTENSION);
        // This attribute is built inline with its name in the fn namespace, whereas
        // makeAttributeUse gives attribute names no namespace.
        var columnAttribute = new AttributeDecl(config, false);
        columnAttribute.setAttributeName(NamespaceUri.FN.qName("column"));
        columnAttribute.setTypeReference(new TypeReference(BuiltInAtomicType.STRING, config, Loc.NONE));
        var columnAu = new AttributeUse(config, columnAttribute);
        columnAu.setUse(Optionality.OPTIONAL);
        fieldType.addAttributeUse(columnAu);
        schema.addType(fieldType);
        var field = makeGlobalElementDecl(schema, "field");
        field.setTypeReference(new TypeReference(fieldType, config, Loc.NONE));
        schema.addElementDecl(field);
        var colsType = makeComplexType("columnsType");
        colsType.setVariety(ComplexVariety.ELEMENT_ONLY);
        colsType.setParticle(makeElementParticle(column, 0, -1));
        schema.addType(colsType);
        var cols = makeGlobalElementDecl(schema, "columns");
        cols.setTypeReference(new TypeReference(colsType, config, Loc.NONE));
        schema.addElementDecl(cols);
        var rowType = makeComplexType("rowType");
        rowType.setVariety(ComplexVariety.ELEMENT_ONLY);
        rowType.setParticle(makeElementParticle(field, 0, -1));
        schema.addType(rowType);
        var row = makeGlobalElementDecl(schema, "row");
        row.setTypeReference(new TypeReference(rowType, config, Loc.NONE));
        schema.addElementDecl(row);
        var rowsType = makeComplexType("rowsType");
        rowsType.setVariety(ComplexVariety.ELEMENT_ONLY);
        rowsType.setParticle(makeElementParticle(row, 0, -1));
        schema.addType(rowsType);
        var rows = makeGlobalElementDecl(schema, "rows");
        rows.setTypeReference(new TypeReference(rowsType, config, Loc.NONE));
        schema.addElementDecl(rows);
        var csvType = makeComplexType("csvType");
        csvType.setVariety(ComplexVariety.ELEMENT_ONLY);
        var csvModGrp =
                makeSequenceModelGroup(
                        makeElementParticle(cols, 0, 1),
                        makeElementParticle(rows, 1, 1));
        // The sequence is not made repeating, so a csv holds at most one columns element, and it
        // must come before the single rows element.
        csvType.setParticle(makeModelGroupParticle(csvModGrp, false));
        schema.addType(csvType);
        var csv = makeGlobalElementDecl(schema, "csv");
        csv.setTypeReference(new TypeReference(csvType, config, Loc.NONE));
        schema.addElementDecl(csv);
    }

    /// <summary>
    /// Creates the named complex type and immediately makes it the declaration's type; the caller
    /// still has to add the type to the schema.
    /// </summary>
    private UserComplexType makeComplexTypeOfElement(ElementDecl decl, string typeName) {
        var type = makeComplexType(typeName);
        decl.setTypeReference(new TypeReference(type, config, Loc.NONE));
        return type;
    }

    /// <summary>
    /// Every type starts with xs:anyType as its base; makeSimpleContentExtensionType,
    /// extendWithKeyAttribute and the CSV field type later replace that base.
    /// </summary>
    private UserComplexType makeComplexType(string typeName) {
        var result = new UserComplexType(config, NamespaceUri.FN.qName(typeName), Loc.NONE);
        result.setBaseTypeReference(new TypeReference(AnyType.getInstance(), config, Loc.NONE));
        return result;
    }

    /// <summary>
    /// The atomic type is used both as the simple content type and as the base of an extension. An
    /// attribute wildcard is added, so every simple-content type built here accepts attributes
    /// outside the fn namespace without validating them.
    /// </summary>
    private UserComplexType makeSimpleContentExtensionType(string typeName, AtomicType simpleType) {
        var type = makeComplexType(typeName);
        type.setVariety(ComplexVariety.SIMPLE);
        type.setSimpleContentTypeReference(new TypeReference(simpleType, config, Loc.NONE));
        type.setBaseTypeReference(new TypeReference(simpleType, config, Loc.NONE));
        type.setDerivationMethod(SchemaType.DERIVATION_EXTENSION);
        addAttributeWildcard(type);
        return type;
    }

    /// <summary>
    /// Makes a global declaration with an fn name and a fresh generated ID, and registers it with
    /// the schema as a substitution group member of itself. The caller still has to call
    /// addElementDecl.
    /// </summary>
    private ElementDecl makeGlobalElementDecl(PreparedSchema schema,
                                              string name) {
        var result = new ElementDecl(config, true, Loc.NONE);
        result.setElementName(NamespaceUri.FN.qName(name));
        result.setGeneratedId(generateElementDeclId());
        schema.addSubstitutionGroupMember(result, result);
        return result;
    }

    /// <summary>
    /// Produces IDs such as "ELEM_ID=1", then "ELEM_ID=2". The counter is static and never reset,
    /// so every schema built in the process draws from the same sequence.
    /// </summary>
    public static string generateElementDeclId() {
        return "ELEM_ID=" + elementDeclarationId++;
    }

    /**
     * Create an element particle
     *
     * @param decl the element declaration that is the target of the element particle
     * @param min  the minimum number of occurrences (usually 0 or 1)
     * @param max  the maximum number of occurrences (often 1, sometimes -1 meaning unbounded)
     * @return the constructed element particle
     */

    private ElementParticle makeElementParticle(ElementDecl decl,
                                                int min, int max) {
        var result = new ElementParticle(config, Loc.NONE);
        result.setTargetComponentName(decl.getComponentName());
        result.setTarget(decl);
        result.setMinOccurs(min);
        result.setMaxOccurs(max);
        return result;
    }

    /// <summary>
    /// The declaration is local (the global flag is false) and is never added to the schema, so it
    /// can be reached only through the returned particle. Each call makes a new declaration with a
    /// new ID.
    /// </summary>
    private ElementParticle makeLocalElementParticle(string name, SchemaType type, int min, int max) {
        var decl = new ElementDecl(config, false, Loc.NONE);
        decl.setElementName(NamespaceUri.FN.qName(name));
        decl.setGeneratedId(generateElementDeclId());
        decl.setTypeReference(new TypeReference(type, config, Loc.NONE));
        return makeElementParticle(decl, min, max);
    }

    /**
     * Make a choice model group containing particles in a specified order
     *
     * @param particles the particles comprising the content of the model group
     * @return the constructed model group
     */

    private ChoiceModelGroup makeChoiceModelGroup(params Particle[] particles) {
        var result = new ChoiceModelGroup();
        result.setContentModel(Arrays.asList(particles));
        return result;
    }

    /**
     * Make a sequence model group containing particles in a specified order
     *
     * @param particles the particles comprising the content of the model group
     * @return the constructed model group
     */

    private SequenceModelGroup makeSequenceModelGroup(params Particle[] particles) {
        var result = new SequenceModelGroup();
        result.setContentModel(Arrays.asList(particles));
        return result;
    }


    /**
     * Create a model group particle referring to a given model group
     *
     * @param modelGroup the model group that is the target of this particle
     * @param repeated   indicates whether its gets reused between branches of an outer choice
     * @return the constructed model group particle
     */

    private ModelGroupParticle makeModelGroupParticle(ModelGroup modelGroup, bool repeated) {
        // When repeated is true the particle occurs zero to unbounded times; when it is false the
        // occurrence bounds are left as the constructor sets them.
        var result = new ModelGroupParticle(config, Loc.NONE);
        result.setTarget(modelGroup);
        if (repeated) {
            result.setMinOccurs(0);
            result.setMaxOccurs(-1);
        }
        return result;
    }

    /// <summary>
    /// Each call creates a new attribute declaration whose name has no namespace and whose
    /// fingerprint comes from the pool. The type reference is built from the built-in type's
    /// fingerprint and then bound straight to the type object.
    /// </summary>
    private AttributeUse makeAttributeUse(string name, BuiltInAtomicType type, Optionality optionality) {
        var ad = new AttributeDecl(config, false);
        int nc = pool.allocateFingerprint(NamespaceUri.NULL, name);
        StructuredQName qName = pool.getStructuredQName(nc);
        ad.setAttributeName(qName, nc);
        var tr = new TypeReference(type.getFingerprint(), config, Loc.NONE);
        tr.setTarget(type);
        ad.setTypeReference(tr);
        var kau = new AttributeUse(config);
        kau.setTargetComponentName(qName);
        kau.setTarget(ad);
        kau.setUse(optionality);
        return kau;
    }

    /// <summary>
    /// Lets the type carry any attribute outside the fn namespace; "skip" means those attributes
    /// are not validated at all.
    /// </summary>
    private void addAttributeWildcard(UserComplexType type) {
        var wildcard = new Wildcard(config);
        wildcard.addDisallowedNamespace(NamespaceUri.FN);
        wildcard.setProcessContents("skip");
        var atWild = new AttributeWildcard(config);
        atWild.setWildcard(wildcard);
        type.setAnyAttribute(atWild);
    }

    /// <summary>
    /// The new type takes the base type's current variety and extends the base type, so it inherits
    /// the base's content and adds the key and escaped-key attributes through the group reference.
    /// The base type's variety must already be set before this is called.
    /// </summary>
    private UserComplexType extendWithKeyAttribute(UserComplexType baseType, string name, AttributeGroupDecl attGroup) {
        var type = makeComplexType(name);
        type.setVariety(baseType.getVariety());
        type.setBaseTypeReference(new TypeReference(baseType, config, Loc.NONE));
        type.setDerivationMethod(SchemaType.DERIVATION_EXTENSION);
        type.addAttributeGroupReference(new AttributeGroupReference(config, attGroup));
        return type;
    }
}
