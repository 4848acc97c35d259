/*
 * Builds one shared table of XPath 4.0 built-in functions, registered by name and arity on top of
 * the XPath 3.1 table. The private constructor runs init, which imports the whole 3.1 set first
 * and then makes one register call per entry. Each call is a fluent chain: populate gives a
 * factory delegate for the implementing class, the result type, a value after it and an integer,
 * and arg declares each argument's position, item type, flags and a further value. Callback
 * function shapes, an eight-way date/time choice and several option-map or string-or-binary
 * choices are built once as locals and captured by the register lambdas that use them. Callers
 * reach the table only through getInstance.
 */
using Saxon.Ejava.util.function;
using Saxon.Eej.functions.qt4;
using Saxon.Eej.functions.qt4.csv;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.hof;
using Saxon.Hej.functions.registry;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.json;
using Saxon.Hej.ma.jnode;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using static Saxon.Hej.ma.map.MapType;
using BooleanValue = Saxon.Hej.value.BooleanValue;
using EmptySequence = Saxon.Hej.value.EmptySequence;
using StringValue = Saxon.Hej.value.StringValue;
using EndsWithSequence = Saxon.Eej.functions.qt4.SequenceMatching.EndsWithSequence;
using StartsWithSequence = Saxon.Eej.functions.qt4.SequenceMatching.StartsWithSequence;
using ContainsSequence = Saxon.Eej.functions.qt4.SequenceMatching.ContainsSequence;
using AccessorFn = Saxon.Hej.functions.AccessorFn;
using CharactersFn = Saxon.Eej.functions.extfn.CharactersFn;
using FunctionAnnotations = Saxon.Eej.functions.extfn.FunctionAnnotations;

namespace Saxon.Eej.functions.registry;

/// <summary>
/// Adds no member beyond the singleton plumbing and init. Everything it holds is put into the base
/// set by the register calls in init.
/// </summary>
public class XPath40FunctionSet : BuiltInFunctionSet {
    /// <summary>
    /// Created by the static field initializer, so the full registration in init runs once, during
    /// type initialization. Each later getInstance call returns this same object.
    /// </summary>
    private static readonly XPath40FunctionSet THE_INSTANCE = new XPath40FunctionSet();

    /// <summary>
    /// Hands back the one instance built at type initialization. It is the only way to get one,
    /// because the constructor is private.
    /// </summary>
    public static XPath40FunctionSet getInstance() {
        return THE_INSTANCE;
    }

    /// <summary>
    /// The base constructor runs before init, so the base set exists when the import and the
    /// register calls start adding to it.
    /// </summary>
    private XPath40FunctionSet() : base() {
        init();
    }

    /// <summary>
    /// The 3.1 import comes before any register call, so every 4.0 entry is added after the
    /// imported ones are present. The locals built along the way are captured by the register
    /// lambdas that use them. Several of them are shared by more than one entry, so changing one
    /// affects all its users.
    /// </summary>
    private void init() {
        // The 3.1 set is obtained through its own getInstance during this type's initialization,
        // so it exists before any 4.0 entry is registered here.
        importFunctionSet(XPath31FunctionSet.getInstance());

        // forEachArg and predicate2 share their first two entries, a single item and a single
        // integer. They differ only in the last one: ANY_SEQUENCE versus OPTIONAL_BOOLEAN. Both
        // are marked withAcceptReducedArity. forEachArg serves for-each; predicate2 serves every,
        // some, filter, index-where, subsequence-where and take-while.
        SpecificFunctionType forEachArg = new SpecificFunctionType(
            new SequenceType[]{
                SequenceType.SINGLE_ITEM,
                SequenceType.SINGLE_INTEGER,
                SequenceType.ANY_SEQUENCE
            }).withAcceptReducedArity();
        SpecificFunctionType predicate2 = new SpecificFunctionType(
            new SequenceType[]{
                SequenceType.SINGLE_ITEM,
                SequenceType.SINGLE_INTEGER,
                SequenceType.OPTIONAL_BOOLEAN
            }).withAcceptReducedArity();
        // Two single items and an OPTIONAL_BOOLEAN, with no withAcceptReducedArity call. The
        // three-argument forms of contains-subsequence, starts-with-subsequence and
        // ends-with-subsequence take a value of this shape as an OPT argument.
        SpecificFunctionType compareFnType = new SpecificFunctionType(
            new SequenceType[]{
                SequenceType.SINGLE_ITEM,
                SequenceType.SINGLE_ITEM,
                SequenceType.OPTIONAL_BOOLEAN
            });

        // A single item followed by ATOMIC_SEQUENCE. sort requires exactly one function of this
        // shape (ONE), while highest and lowest accept it as OPT.
        SpecificFunctionType ft = new SpecificFunctionType(
            new SequenceType[]{SequenceType.SINGLE_ITEM, SequenceType.ATOMIC_SEQUENCE});

        // A single GNode followed by a GNode sequence. Used only by transitive-closure, whose
        // second argument must be exactly one function of this shape.
        SpecificFunctionType navigator = new SpecificFunctionType(
            new SequenceType[]{SequenceType.SINGLE_GNODE, SequenceType.GNODE_SEQUENCE});

        // Built from UNTYPED_ATOMIC: exactly one, then zero or more, then OPTIONAL_ITEM. replace
        // accepts either a plain string or a function of this shape for its third argument,
        // through a ChoiceItemType.
        SpecificFunctionType replaceAction = new SpecificFunctionType(
            new SequenceType[]{BuiltInAtomicType.UNTYPED_ATOMIC.one(),
                BuiltInAtomicType.UNTYPED_ATOMIC.zeroOrMore(),
                SequenceType.OPTIONAL_ITEM});
        // Two single items, a single integer and ANY_SEQUENCE. Unlike forEachArg it is not marked
        // withAcceptReducedArity, even though it also carries an integer entry. for-each-pair
        // requires exactly one such function.
        SpecificFunctionType forEachPairArg = new SpecificFunctionType(new SequenceType[]{
            SequenceType.SINGLE_ITEM,
            SequenceType.SINGLE_ITEM,
            SequenceType.SINGLE_INTEGER,
            SequenceType.ANY_SEQUENCE
            }
        );

        // The eight date and time types, from DATE_TIME down to G_DAY, as one choice. The field
        // accessors for year, month, day, hours, minutes, seconds and timezone, and
        // parts-of-dateTime, take it as their argument type. build-dateTime uses it as its result
        // type.
        ChoiceItemType chronoType = ChoiceItemType.of(new ItemType[]{BuiltInAtomicType.DATE_TIME,
            BuiltInAtomicType.DATE,
            BuiltInAtomicType.TIME,
            BuiltInAtomicType.G_YEAR,
            BuiltInAtomicType.G_YEAR_MONTH,
            BuiltInAtomicType.G_MONTH,
            BuiltInAtomicType.G_MONTH_DAY,
            BuiltInAtomicType.G_DAY});


        // Each entry is a register call: the name, then either one arity or a pair of numbers,
        // then a lambda that receives the entry and chains populate and arg onto it. The populate
        // delegate builds a new AllEqual on each invocation, rather than sharing one object. Here
        // the single argument is any number of atomic values (STAR) with EMPTY as its fifth value,
        // and the integer is 1056.
        register("all-equal", 1, e => e
            .populate(() => new AllEqual(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                1056)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY));
        // The two-argument form swaps AllEqual for CollatingFunctionFree, adds an optional string
        // argument, and changes the integer from 1056 to 1032. Every entry in this table that
        // builds a CollatingFunctionFree ends with such an optional string argument, whatever name
        // it serves. So this one class backs many names.
        register("all-equal", 2, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                1032)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));
        register("all-different", 1, e => e
            .populate(() => new AllDifferent(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                1056)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY));
        register("all-different", 2, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                1032)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        // Unlike all-equal, both sides must be exactly one atomic value (ONE rather than STAR),
        // and neither argument has a fifth value.
        register("atomic-equal", 2, e => e
            .populate(() => new AtomicEqual(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, ONE, null)
            .arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE, null));

        // Held in a local because three entries share it. atomic-type-annotation and
        // node-type-annotation return exactly one such record, while schema-type returns it as
        // OPT.
        ItemType schemaTypeRecord = RecordType.SCHEMA_TYPE_RECORD;
        register("atomic-type-annotation", 1, e => e
            .populate(() => new AtomicTypeAnnotationFn(),
                schemaTypeRecord,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, ONE, null));

        // The argument type is DateTimeRecordFn.DATE_TIME_RECORD_ITEM_TYPE, the same record that
        // dateTime-record and parts-of-dateTime return. So their output matches this input by
        // declared type. The result is any one of the chronoType members, or none (OPT).
        register("build-dateTime", 1, e => e
            .populate(() => new BuildDateTimeFn(),
                chronoType,
                OPT,
                0)
            .arg(0, DateTimeRecordFn.DATE_TIME_RECORD_ITEM_TYPE, OPT, EMPTY));

        // The pair 1, 2 comes with two arg calls. In every ranged entry in this table, the second
        // number equals the count of arg calls, for example 0, 7 for dateTime-record with seven
        // arguments. The structure argument uses BuildURI.uriStructureRecord, which parse-uri
        // returns. The map argument here gets no setOptionDetails call, unlike doc, parse-json and
        // many others.
        register("build-uri", 1, 2, e => e
            .populate(() => new BuildURI(),
                BuiltInAtomicType.STRING,
                ONE,66048)
            .arg(0, BuildURI.uriStructureRecord, ONE, null)
            .arg(1, ANY_MAP_TYPE, OPT, null));



        // A LocalUnionType of string and positive integer. An integer argument of 0 or below falls
        // outside the declared union, while any string fits it.
        register("char", 1, e => e
            .populate(() => new CharFn(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, LocalUnionType.of(BuiltInAtomicType.STRING, BuiltInAtomicType.POSITIVE_INTEGER), ONE, null));
        // CharactersFn comes through a using alias from the extfn namespace, not from qt4 like
        // most classes here. The result is a string sequence (STAR) from one optional string.
        register("characters", 1, e => e
            .populate(() => new CharactersFn(),
                BuiltInAtomicType.STRING,
                STAR,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));
        // The second argument is a string declared OPT, and the pair 1, 2 also allows it to be
        // left off. The first must be exactly one dateTime.
        register("civil-timezone", 1, 2, e => e
            .populate(() => new CivilTimezoneFn(),
                BuiltInAtomicType.DAY_TIME_DURATION,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.DATE_TIME, ONE, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        register("codepoints-to-string", 1, e => e
            .populate(() => new CodepointsToString(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.INTEGER, STAR, null));

        // Takes exactly one map and returns one string. No option details are attached, so the
        // map's keys are not described by this registration.
        register("collation", 1, e => e
            .populate(() => new CollationFn(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, ANY_MAP_TYPE, ONE, null));

        register("collation-available", 1, e => e
            .populate(() => new CollationAvailable(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.STRING, ONE, null));

        // Only arity 2 is registered here. The result is BASE64_BINARY, and the trailing optional
        // string follows the CollatingFunctionFree pattern.
        register("collation-key", 2, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.BASE64_BINARY,
                ONE,
                32)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        // The two forms use different classes and integers: Compare with 32 for arity 2,
        // CollatingFunctionFree with 8 for arity 3. Both declare the two compared values as OPT
        // with EMPTY, and both return an OPT INTEGER.
        register("compare", 2, e => e
            .populate(() => new Compare(),
                BuiltInAtomicType.INTEGER,
                OPT,
                32)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, OPT, EMPTY)
            .arg(1, BuiltInAtomicType.ANY_ATOMIC, OPT, EMPTY));

        register("compare", 3, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.INTEGER,
                OPT,
                8)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, OPT, EMPTY)
            .arg(1, BuiltInAtomicType.ANY_ATOMIC, OPT, EMPTY)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));

        // Registered at arity 1 with a STAR argument of any atomic type. The integer slot takes
        // the constant SEQV instead of a literal number.
        register("concat", 1, e => e
            .populate(() => new Concat(),
                BuiltInAtomicType.STRING,
                ONE,
                SEQV)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, null));

        // Only the three-argument form is registered here. The first argument's fifth value is
        // null and the second's is BooleanValue.TRUE. ends-with and starts-with repeat this exact
        // shape, while substring-after and substring-before use null for both.
        register("contains", 3, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                8)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, BooleanValue.TRUE)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));
        // Both arities build the same class through the SequenceMatching alias. The three-argument
        // one only adds an OPT compareFnType argument. The same two-entry pattern repeats for
        // ends-with-subsequence and starts-with-subsequence, each with FALSE as the fifth value of
        // the second argument.
        register("contains-subsequence", 2, e => e
            .populate(() => new ContainsSequence(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, BooleanValue.FALSE));
        register("contains-subsequence", 3, e => e
            .populate(() => new ContainsSequence(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, BooleanValue.FALSE)
            .arg(2, compareFnType, OPT, null));
        // The token list is a string sequence (STAR), while the token itself must be exactly one
        // string.
        register("contains-token", 3, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                8)
            .arg(0, BuiltInAtomicType.STRING, STAR, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));

        // csv-doc uses a 1, 2 range, but shares ParseCsv's result type and option details with
        // parse-csv. parse-csv, csv-to-arrays and csv-to-xml instead register arity 1 and arity 2
        // as two separate entries that repeat the same option details.
        register("csv-doc", 1, 2, e => e
            .populate(() => new CsvDoc(),
                ParseCsv.RESULT_TYPE,
                OPT,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(ParseCsv.OPTION_DETAILS));
        // The result is a sequence (STAR) of arrays whose members are each a single string. Both
        // arities attach CsvToArrays.OPTION_DETAILS, even though only arity 2 declares a map
        // argument.
        register("csv-to-arrays", 1, e => e
            .populate(() => new CsvToArrays(),
                new ArrayItemType(SequenceType.SINGLE_STRING),
                STAR,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .setOptionDetails(CsvToArrays.OPTION_DETAILS));
        register("csv-to-arrays", 2, e => e
            .populate(() => new CsvToArrays(),
                new ArrayItemType(SequenceType.SINGLE_STRING),
                STAR,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(CsvToArrays.OPTION_DETAILS));


        // A document node whose element test names csv in the FN namespace with an empty prefix.
        // Both csv-to-xml entries share this object.
        ItemType csvToXmlResultType = new DocumentNodeType(new PortableNamedXNodeType(1, new StructuredQName("", NamespaceUri.FN, "csv")));

        register("csv-to-xml", 1, e => e
            .populate(() => new CsvToXml(),
                csvToXmlResultType,
                OPT,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .setOptionDetails(CsvToXml.OPTION_DETAILS));
        register("csv-to-xml", 2, e => e
            .populate(() => new CsvToXml(),
                csvToXmlResultType,
                OPT,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(CsvToXml.OPTION_DETAILS));

        // The pair 0, 7 allows a call with no arguments. The first five arguments are integers,
        // the sixth a decimal and the seventh a dayTimeDuration, each OPT. The same record type is
        // returned by parts-of-dateTime and accepted by build-dateTime.
        register("dateTime-record", 0, 7, e => e
            .populate(() => new DateTimeRecordFn(),
                DateTimeRecordFn.DATE_TIME_RECORD_ITEM_TYPE,
                OPT,
                0)
            .arg(0, BuiltInAtomicType.INTEGER, OPT, null)
            .arg(1, BuiltInAtomicType.INTEGER, OPT, null)
            .arg(2, BuiltInAtomicType.INTEGER, OPT, null)
            .arg(3, BuiltInAtomicType.INTEGER, OPT, null)
            .arg(4, BuiltInAtomicType.INTEGER, OPT, null)
            .arg(5, BuiltInAtomicType.DECIMAL, OPT, null)
            .arg(6, BuiltInAtomicType.DAY_TIME_DURATION, OPT, null));

        // Because the argument type is chronoType, a gYear value meets the declared type of
        // day-from-dateTime as well as a date does. G_YEAR is one of the eight choices. What each
        // accessor returns for such a value is up to its class.
        register("day-from-dateTime", 1, e => e
            .populate(() => new AccessorFn.DayFromDateTime(),
                BuiltInAtomicType.INTEGER,
                OPT,
                0)
            .arg(0, chronoType, OPT, EMPTY));

        // DeepEqual.makeDeepEqual(40) is evaluated once here, while init runs, and its result is
        // handed to populate directly. Most entries instead pass a lambda that constructs per
        // invocation. All three arguments carry ABS combined by bitwise OR with their occurrence
        // flag. The third accepts either a string or a map.
        register("deep-equal", 2, 3, e => e
            .populate(DeepEqual.makeDeepEqual(40),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                8)
            .arg(0, Type.ITEM_TYPE, STAR | ABS, null)
            .arg(1, Type.ITEM_TYPE, STAR | ABS, null)
            .arg(2, ChoiceItemType.of(BuiltInAtomicType.STRING, ANY_MAP_TYPE), OPT|ABS, null));

        // The pair 1, 1 fixes the arity at one, the same as a single arity number. The integer
        // 66048 matches the CSV, parse-html and parse-xml entries.
        register("decode-from-uri", 1, 1, e => e
            .populate(() => new DecodeFromURI(),
                BuiltInAtomicType.STRING,
                ONE,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));

        // valuePredicate and valueAction take a whole sequence plus an integer and differ only in
        // the last entry. Both are marked withAcceptReducedArity. do-until and while-do take one
        // of each, in opposite orders.
        SpecificFunctionType valuePredicate = new SpecificFunctionType(new SequenceType[]{
                SequenceType.ANY_SEQUENCE, SequenceType.SINGLE_INTEGER, SequenceType.OPTIONAL_BOOLEAN
            }).withAcceptReducedArity();
        SpecificFunctionType valueAction = new SpecificFunctionType(new SequenceType[]{
                SequenceType.ANY_SEQUENCE, SequenceType.SINGLE_INTEGER, SequenceType.ANY_SEQUENCE
            }).withAcceptReducedArity();
        // The pair 0, 1 allows a call with no argument. The one argument is any number of GNodes
        // with EMPTY as its fifth value, and the result is a GNode sequence, with integer 1025.
        register("distinct-ordered-nodes", 0, 1, e => e
            .populate(() => new DistinctOrderedNodes(),
                AnyGNodeType.getInstance(),
                STAR,
                1025)
            .arg(0, AnyGNodeType.getInstance(), STAR, EMPTY));
        register("distinct-values", 2, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.ANY_ATOMIC,
                STAR,
                1032)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        // Both decimals are required (ONE). The third, integer argument is optional by both the 2,
        // 3 pair and its OPT flag. The result is exactly one
        // DivideDecimals.QUOTIENT_AND_REMAINDER_RECORD.
        register("divide-decimals", 2, 3, e => e
            .populate(() => new DivideDecimals(),
                DivideDecimals.QUOTIENT_AND_REMAINDER_RECORD,
                ONE,
                8)
            .arg(0, BuiltInAtomicType.DECIMAL, ONE, null)
            .arg(1, BuiltInAtomicType.DECIMAL, ONE, null)
            .arg(2, BuiltInAtomicType.INTEGER, OPT, null));

        // The action comes second and the predicate third; while-do registers them the other way
        // round. Swapping the arguments in either entry would type-check the wrong callback.
        register("do-until", 3, e => e
            .populate(() => new DoUntilFn(),
                AnyItemType.INSTANCE,
                STAR,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, valueAction, ONE, null)
            .arg(2, valuePredicate, ONE, null));

        // Doc.makeOptionsParameter(40) is called separately for doc and for doc-available, so each
        // entry gets the result of its own call. doc spans arities 1 to 2 while doc-available is
        // fixed at 2. The first argument's fifth value is EMPTY for doc and FALSE for
        // doc-available. Both use integer 520, like the unparsed-text family.
        register("doc", 1, 2, e => e
            .populate(() => new Doc(),
                NodeKindType.DOCUMENT,
                OPT,
                520)
            .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(Doc.makeOptionsParameter(40)));

        register("doc-available", 2, e => e
            .populate(() => new DocAvailable(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                520)
            .arg(0, BuiltInAtomicType.STRING, OPT, BooleanValue.FALSE)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(Doc.makeOptionsParameter(40)));

        // Same split as all-equal: a dedicated class with 1056 at arity 1, and
        // CollatingFunctionFree with 1032 plus an optional string at arity 2.
        register("duplicate-values", 1, e => e
            .populate(() => new DuplicateValues(),
                BuiltInAtomicType.ANY_ATOMIC,
                STAR,
                1056)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY));
        register("duplicate-values", 2, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.ANY_ATOMIC,
                STAR,
                1032)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));
        // Returns at most one map from string keys to optional items. element-to-map-plan below
        // instead takes any number of document or element nodes and returns exactly one
        // ElementToMapPlan.RETURN_TYPE value.
        register("element-to-map", 1, 2, e => e
            .populate(() => new ElementToMap(),
                new MapType(BuiltInAtomicType.STRING, SequenceType.OPTIONAL_ITEM),
                OPT,
                0)
            .arg(0, NodeKindType.ELEMENT, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(ElementToMap.OPTION_DETAILS));
        register("element-to-map-plan", 1, e => e
            .populate(() => new ElementToMapPlan(),
                ElementToMapPlan.RETURN_TYPE,
                ONE,
                0)
            .arg(0, ChoiceItemType.of(NodeKindType.DOCUMENT, NodeKindType.ELEMENT), STAR, null));
        register("ends-with", 3, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                8)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, BooleanValue.TRUE)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));
        register("ends-with-subsequence", 2, e => e
            .populate(() => new EndsWithSequence(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, BooleanValue.FALSE));
        register("ends-with-subsequence", 3, e => e
            .populate(() => new EndsWithSequence(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, BooleanValue.FALSE)
            .arg(2, compareFnType, OPT, null));

        // Both arities build Error and declare an item-sequence result with LATE. The
        // three-argument form adds a STAR argument of any item type after the optional QName and
        // string.
        register("error", 2, e => e
            .populate(() => new Error(),
                Type.ITEM_TYPE,
                STAR,
                LATE)
            .arg(0, BuiltInAtomicType.QNAME, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));
        register("error", 3, e => e
            .populate(() => new Error(),
                Type.ITEM_TYPE,
                STAR,
                LATE)
            .arg(0, BuiltInAtomicType.QNAME, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, Type.ITEM_TYPE, STAR, null));

        // every and some are built alike: the same arity split, LATE, and predicate2 as an OPT
        // second argument. They differ only in class and in the fifth value of the sequence
        // argument, TRUE for every and FALSE for some.
        register("every", 1, e => e
            .populate(() => new EveryFn(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, BooleanValue.TRUE));
        register("every", 2, e => e
            .populate(() => new EveryFn(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, BooleanValue.TRUE)
            .arg(1, predicate2, OPT, null));

        // Both argument and result are OPT, so the registration allows an absent QName and an
        // absent string result.
        register("expanded-QName", 1, e => e
            .populate(() => new ExpandedQNameFn(),
                BuiltInAtomicType.STRING,
                OPT,
                0)
            .arg(0, BuiltInAtomicType.QNAME, OPT, null));

        // The sequence has EMPTY as its fifth value, and the function must be exactly one value of
        // forEachArg's shape. for-each-pair has two such sequences and uses forEachPairArg.
        register("for-each", 2, e => e
            .populate(() => new ForEachFn(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, EMPTY)
            .arg(1, forEachArg, ONE, null));
        register("for-each-pair", 3, e => e
            .populate(() => new ForEachPairFn(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, EMPTY)
            .arg(1, AnyItemType.INSTANCE, STAR, EMPTY)
            .arg(2, forEachPairArg, ONE, null));

        // The sequence argument carries TRA combined by bitwise OR with STAR, and the integer is
        // 513. identity and trace share that integer. filter requires its predicate (ONE), whereas
        // every and some take predicate2 as OPT.
        register("filter", 2, e => e
            .populate(() => new FilterFn(),
                AnyItemType.INSTANCE,
                STAR,
                513)
            .arg(0, AnyItemType.INSTANCE, STAR|TRA, EMPTY)
            .arg(1, predicate2, ONE, null));

        // Sequence, then single item, then sequence. foldRightArg below swaps the first two
        // entries, so the two fold entries cannot share one function type.
        SpecificFunctionType foldLeftArg = new SpecificFunctionType(new[]{
            SequenceType.ANY_SEQUENCE, SequenceType.SINGLE_ITEM, SequenceType.ANY_SEQUENCE});
        register("fold-left", 3, e => e
            .populate(() => new FoldLeftFn(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, null)
            .arg(2, foldLeftArg, ONE, null));

        // Single item first, accumulated sequence second: the reverse of foldLeftArg.
        SpecificFunctionType foldRightArg = new SpecificFunctionType(new[]{
            SequenceType.SINGLE_ITEM, SequenceType.ANY_SEQUENCE, SequenceType.ANY_SEQUENCE});
        register("fold-right", 3, e => e
            .populate(() => new FoldRightFn(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, null)
            .arg(2, foldRightArg, ONE, null));

        // Returns at most one item (OPT) from any number of items. The fifth value of its argument
        // is EmptySequence.INSTANCE rather than EMPTY.
        register("foot", 1, e => e
            .populate(() => new FootFn(),
                AnyItemType.INSTANCE,
                OPT,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, EmptySequence.INSTANCE));

        // FormatDate backs format-date, format-dateTime and format-time, which differ only in the
        // first argument's type: DATE, DATE_TIME or TIME. Arguments 2 to 4 each get a sixth value,
        // a lambda that builds a new empty-sequence literal each time it is invoked. The pair 2, 5
        // puts exactly those three beyond the lowest arity.
        register("format-date", 2, 5, e => e
            .populate(() => new FormatDate(),
                BuiltInAtomicType.STRING,
                OPT,
                CARD0)
            .arg(0, BuiltInAtomicType.DATE, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence())
            .arg(3, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence())
            .arg(4, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence()));
        register("format-dateTime", 2, 5, e => e
            .populate(() => new FormatDate(),
                BuiltInAtomicType.STRING,
                OPT,
                CARD0)
            .arg(0, BuiltInAtomicType.DATE_TIME, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence())
            .arg(3, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence())
            .arg(4, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence()));
        // Registered as two separate entries, both with integer 528. The number argument is any
        // numeric type and OPT, and the picture string must be exactly one.
        register("format-number", 2, e => e
            .populate(() => new FormatNumber(),
                BuiltInAtomicType.STRING,
                ONE,
                528)
            .arg(0, NumericType.getInstance(), OPT, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null));
        // A choice of string or map, the same construction as mapOrString and deep-equal's third
        // argument, but built as a separate object here.
        ItemType formatNumberOptions = ChoiceItemType.of(BuiltInAtomicType.STRING, ANY_MAP_TYPE);
        register("format-number", 3, e => e
            .populate(() => new FormatNumber(),
                BuiltInAtomicType.STRING,
                ONE,
                528)
            .arg(0, NumericType.getInstance(), OPT, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, formatNumberOptions, OPT, null));
        register("format-time", 2, 5, e => e
            .populate(() => new FormatDate(),
                BuiltInAtomicType.STRING,
                OPT,
                CARD0)
            .arg(0, BuiltInAtomicType.TIME, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence())
            .arg(3, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence())
            .arg(4, BuiltInAtomicType.STRING, OPT, null, () => Literal.makeEmptySequence()));

        // Returns any number of maps from QName to an atomic sequence, for exactly one function
        // item of any type.
        register("function-annotations", 1, e => e
            .populate(() => new FunctionAnnotations(),
                new MapType(BuiltInAtomicType.QNAME, SequenceType.ATOMIC_SEQUENCE),
                STAR,
                0)
            .arg(0, AnyFunctionType.INSTANCE, ONE, null));

        register("function-identity", 1, e => e
            .populate(() => new FunctionIdentity(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, AnyFunctionType.INSTANCE, ONE, null));

        // The node argument carries INS combined with OPT and has the empty string as its fifth
        // value. has-children uses the same flags but null instead.
        register("generate-id", 1, e => e
            .populate(() => new GenerateId_1(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, AnyGNodeType.getInstance(), OPT | INS, StringValue.EMPTY_STRING));

        register("graphemes", 1, e => e
            .populate(() => new GraphemesFn(),
                BuiltInAtomicType.STRING,
                STAR,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));

        register("has-children", 1, e => e
            .populate(() => new HasChildren_1(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, AnyGNodeType.getInstance(), OPT | INS, null));

        // The same three types as stringOrBinary further down, but built as a LocalUnionType
        // instead of a ChoiceItemType. The two are separate objects and are not interchangeable in
        // code that checks the class.
        LocalUnionType hashInput = LocalUnionType.of(BuiltInAtomicType.STRING,
            BuiltInAtomicType.HEX_BINARY, BuiltInAtomicType.BASE64_BINARY);
        register("hash", 1, 3, e => e
            .populate(() => new HashFn(),
                BuiltInAtomicType.HEX_BINARY,
                OPT,
                0)
            .arg(0, hashInput, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(HashFn.getOptionDetails()));

        // highest and lowest share HighestOrLowest and an identical signature: items, an optional
        // string, and an optional function of shape ft. Only the registered name tells them apart.
        register("highest", 1, 3, e => e
            .populate(() => new HighestOrLowest(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, ft, OPT, null));

        register("hours-from-dateTime", 1, e => e
            .populate(() => new AccessorFn.HoursFromDateTime(),
                BuiltInAtomicType.INTEGER,
                OPT,
                0)
            .arg(0, chronoType, OPT, EMPTY));

        // A document node whose element test is LocalQNameTest("html"), which carries only a local
        // name, whereas the CSV result type also fixes a namespace URI. html-doc and parse-html
        // both return it.
        ItemType parseHtmlResult = new DocumentNodeType(
            new PortableNamedXNodeType(1, new LocalQNameTest("html")));

        // HtmlDoc.makeOptionsParameter() takes no argument, unlike Doc and ParseJsonFn, which
        // receive 40. parse-html calls it again separately.
        register("html-doc", 1, 2, e => e
            .populate(() => new HtmlDoc(),
                parseHtmlResult,
                OPT,
                520)
            .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(HtmlDoc.makeOptionsParameter()));

        register("identity", 1, e => e
            .populate(() => new IdentityFn(),
                AnyItemType.INSTANCE,
                STAR,
                513)
            .arg(0, AnyItemType.INSTANCE, STAR, null));

        // Only the collation-taking arity 3 is registered here. The searched value must be exactly
        // one atomic value, while the sequence is STAR with EMPTY as its fifth value.
        register("index-of", 3, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.INTEGER,
                STAR,
                8)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
            .arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));
        // Returns any number of integers, and needs exactly one predicate2 function together with
        // the item sequence.
        register("index-where", 2, e => e
            .populate(() => new IndexWhere(),
                BuiltInAtomicType.INTEGER,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, predicate2, ONE, null));

        // Keys are a LocalUnionType of NCName and InScopeNamespacesFn.EMPTY_STRING_TYPE. Each
        // value is exactly one anyURI.
        ItemType inScopeNamespacesResult = new MapType(
            LocalUnionType.of(BuiltInAtomicType.NCNAME, InScopeNamespacesFn.EMPTY_STRING_TYPE),
            BuiltInAtomicType.ANY_URI.one());

        register("in-scope-namespaces", 1, e => e
            .populate(() => new InScopeNamespacesFn(),
                inScopeNamespacesResult,
                ONE,
                LATE)
            .arg(0, NodeKindType.ELEMENT, ONE, null));

        // innermost flags its nodes NAV with integer 0, while outermost flags them TRA with
        // integer 1, although both take and return GNode sequences.
        register("innermost", 1, e => e
            .populate(() => new Innermost(),
                AnyGNodeType.getInstance(),
                STAR,
                0)
            .arg(0, AnyGNodeType.getInstance(), STAR|NAV, null));
        register("insert-separator", 2, e => e
            .populate(() => new InsertSeparator(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, null));
       
        // The zero-argument jvalue declares no arg and uses ContextItemAccessorFunction with
        // integer 516. The one-argument form uses JValueFn with LATE. jposition, jkey, type-of and
        // siblings repeat this pairing, and root registers only the zero-argument entry.
        register("jvalue", 0, e => e
            .populate(() => new ContextItemAccessorFunction(),
                AnyItemType.INSTANCE,
                STAR,
                516));
        
        register("jvalue", 1, e => e
            .populate(() => new JValueFn(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyJNodeType.getInstance(), OPT, null));

        register("jposition", 0, e => e
            .populate(() => new ContextItemAccessorFunction(),
                BuiltInAtomicType.INTEGER,
                OPT,
                516));
        
        register("jposition", 1, e => e
            .populate(() => new JNodePositionFn(),
                BuiltInAtomicType.INTEGER,
                OPT,
                LATE)
            .arg(0, AnyJNodeType.getInstance(), OPT, null));

        register("jkey", 0, e => e
            .populate(() => new ContextItemAccessorFunction(),
                BuiltInAtomicType.ANY_ATOMIC,
                OPT,
                516));
        
        register("jkey", 1, e => e
            .populate(() => new JKeyFn(),
                BuiltInAtomicType.ANY_ATOMIC,
                OPT,
                LATE)
            .arg(0, AnyJNodeType.getInstance(), OPT, null));


        // A RootJNodeType over exactly one value that is a map or an array. jtree's single
        // argument is declared with that same map-or-array choice.
        ItemType jTreeResult = new RootJNodeType(
            SequenceType.one(ChoiceItemType.of(
                MapType.ANY_MAP_TYPE, ArrayItemType.ANY_ARRAY_TYPE)));

        register("jtree", 1, e => e
            .populate(() => new JTreeFn(),
                jTreeResult,
                ONE,
                LATE)
            .arg(0, ChoiceItemType.of(ANY_MAP_TYPE, ArrayItemType.ANY_ARRAY_TYPE), ONE, null));

        // The pair 0, 2 lets both arguments be omitted. The first has a sixth value, a lambda that
        // builds a new ContextItemExpression each time, and carries NAV with OPT. Integer 516
        // matches the context-accessor entries.
        register("path", 0, 2, e => e
            .populate(() => new PathFn(),
                BuiltInAtomicType.STRING,
                OPT,
                516)
            .arg(0, AnyGNodeType.getInstance(), OPT|NAV, null, () => new ContextItemExpression())
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(PathFn.getOptionDetails()));

        register("is-NaN", 1, e => e
            .populate(() => new IsNaN(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                LATE)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, ONE, null));

        // Both the item sequence and the integer positions use EmptySequence.INSTANCE as their
        // fifth value, and both are STAR.
        register("items-at", 2, e => e
            .populate(() => new ItemsAt(),
                AnyItemType.INSTANCE,
                STAR,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, EmptySequence.INSTANCE)
            .arg(1, BuiltInAtomicType.INTEGER, STAR, EmptySequence.INSTANCE));

        // Only arity 2 is registered here. It shares ParseJsonFn.makeOptionsParameter(40) with
        // parse-json, each calling it separately.
        register("json-doc", 2, e => e
            .populate(() => new JsonDoc(),
                AnyItemType.INSTANCE,
                OPT,
                LATE)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(ParseJsonFn.makeOptionsParameter(40)));

        register("json-to-xml", 1, 2, e => e
            .populate(() => new JsonToXMLFn(),
                JsonToXMLFn.RESULT_TYPE,
                OPT,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(JsonToXMLFn.makeOptionsParameter(40)));

        // The module URI must be exactly one string, and the result is exactly one
        // LoadXqueryModule.RESULT_TYPE value.
        register("load-xquery-module", 2, e => e
            .populate(() => new LoadXqueryModule(),
                LoadXqueryModule.RESULT_TYPE,
                ONE,
                LATE)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(LoadXqueryModule.makeOptionsParameter(40)));

        register("lowest", 1, 3, e => e
            .populate(() => new HighestOrLowest(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, ft, OPT, null));

        register("matches", 3, e => e
            .populate(() => new Matches(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));

        // max and min are registered identically apart from the name: CollatingFunctionFree, an
        // OPT any-atomic result, integer 33800, and the trailing optional string.
        register("max", 2, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.ANY_ATOMIC,
                OPT,
                33800)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        // The result is ErrorType with SIDE in the slot after it; void below shares both. The
        // input sequence is flagged TRA like filter's, and the integer is 8704.
        register("message", 1, 2, e => e
            .populate(() => new MessageFn(),
                ErrorType.getInstance(),
                SIDE,
                8704)
            .arg(0, Type.ITEM_TYPE, STAR | TRA, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        register("min", 2, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.ANY_ATOMIC,
                OPT,
                33800)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        register("minutes-from-dateTime", 1, e => e
            .populate(() => new AccessorFn.MinutesFromDateTime(),
                BuiltInAtomicType.INTEGER,
                OPT,
                0)
            .arg(0, chronoType, OPT, EMPTY));

        register("month-from-dateTime", 1, e => e
            .populate(() => new AccessorFn.MonthFromDateTime(),
                BuiltInAtomicType.INTEGER,
                OPT,
                0)
            .arg(0, chronoType, OPT, EMPTY));

        // The prefix is a choice of NCName and a one-member EnumerationUnionType. The element must
        // be exactly one and is flagged INS.
        register("namespace-uri-for-prefix", 2, e => e
            .populate(() => new NamespaceForPrefix(),
                BuiltInAtomicType.ANY_URI,
                OPT,
                0)
            .arg(0, ChoiceItemType.of(BuiltInAtomicType.NCNAME, EnumerationUnionType.of("")),
                OPT,
                null)
            .arg(1, NodeKindType.ELEMENT, ONE | INS, null));

        register("normalize-space", 1, e => e
            .populate(() => new NormalizeSpace_1(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, OPT, null));

        register("outermost", 1, e => e
            .populate(() => new Outermost(),
                AnyGNodeType.getInstance(),
                STAR,
                1)
            .arg(0, AnyGNodeType.getInstance(), STAR|TRA, null));

        // The second argument is exactly one map whose keys are positive integers and whose values
        // are any sequence. The result is exactly one function item.
        register("partial-apply", 2, e => e
            .populate(() => new PartialApplyFn(),
                AnyFunctionType.INSTANCE,
                ONE,
                LATE)
            .arg(0, AnyFunctionType.INSTANCE, ONE, null)
            .arg(1, new MapType(BuiltInAtomicType.POSITIVE_INTEGER, SequenceType.ANY_SEQUENCE),
                ONE, null));

        // Goes the opposite way to build-dateTime: any chronoType value in, at most one
        // DateTimeRecordFn record out.
        register("parts-of-dateTime", 1, e => e
            .populate(() => new PartsOfDateTimeFn(),
                DateTimeRecordFn.DATE_TIME_RECORD_ITEM_TYPE,
                OPT,
                0)
            .arg(0, chronoType, OPT, EMPTY));

        register("root", 0, e => e
            .populate(() => new ContextItemAccessorFunction(),
                AnyGNodeType.getInstance(),
                OPT,
                516));

        register("type-of", 0, e => e
            .populate(() => new ContextItemAccessorFunction(),
                BuiltInAtomicType.STRING,
                ONE,
                516));

        register("type-of", 1, e => e
            .populate(() => new TypeOf_1(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, EMPTY));

        register("node-type-annotation", 1, e => e
            .populate(() => new NodeTypeAnnotationFn(),
                schemaTypeRecord,
                ONE,
                0)
            .arg(0, ChoiceItemType.of(NodeKindType.ELEMENT, NodeKindType.ATTRIBUTE), ONE, null));

        register("normalize-unicode", 2, e => e
            .populate(() => new NormalizeUnicode(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, StringValue.EMPTY_STRING)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        // Two sequences in, one sequence out, with no reduced-arity marking. op returns exactly
        // one function of this shape for exactly one string.
        SpecificFunctionType operatorType = new SpecificFunctionType(new SequenceType[]{
            SequenceType.ANY_SEQUENCE, SequenceType.ANY_SEQUENCE, SequenceType.ANY_SEQUENCE
        });
        register("op", 1, e => e
            .populate(() => new OpFn(),
                operatorType,
                ONE,
                LATE)
            .arg(0, BuiltInAtomicType.STRING, ONE, null));

        // String, hexBinary or base64Binary as a ChoiceItemType. parse-html, parse-xml and
        // parse-xml-fragment accept any of these as their first argument.
        ChoiceItemType stringOrBinary = ChoiceItemType.of(BuiltInAtomicType.STRING, BuiltInAtomicType.HEX_BINARY, BuiltInAtomicType.BASE64_BINARY);

        // Two separate entries share ParseCsv.RESULT_TYPE and ParseCsv.OPTION_DETAILS, the same
        // pair csv-doc uses.
        register("parse-csv", 1, e => e
            .populate(() => new ParseCsv(),
                ParseCsv.RESULT_TYPE,
                OPT,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .setOptionDetails(ParseCsv.OPTION_DETAILS));
        register("parse-csv", 2, e => e
            .populate(() => new ParseCsv(),
                ParseCsv.RESULT_TYPE,
                OPT,
                66048)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(ParseCsv.OPTION_DETAILS));
        register("parse-html", 1, 2, e => e
            .populate(() => new ParseHtml(),
                parseHtmlResult,
                OPT,
                66048)
            .arg(0, stringOrBinary, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(HtmlDoc.makeOptionsParameter()));

        register("parse-integer", 1, 2, e => e
            .populate(() => new ParseInteger(),
                BuiltInAtomicType.INTEGER,
                OPT,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.INTEGER, OPT, null));

        register("parse-json", 1, 2, e => e
            .populate(() => new ParseJsonFn(),
                AnyItemType.INSTANCE,
                OPT,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(ParseJsonFn.makeOptionsParameter(40)));

        register("parse-uri", 1, 2, e => e
            .populate(() => new ParseURI(),
                BuildURI.uriStructureRecord,
                OPT,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, ANY_MAP_TYPE, OPT, null));

        // parse-xml declares a document node containing an element, while parse-xml-fragment
        // declares any document node. Both use integer 66048 and their own
        // makeOptionsParameter(40).
        register("parse-xml", 1, 2, e => e
            .populate(() => new ParseXml(),
                new DocumentNodeType(NodeKindType.ELEMENT),
                OPT,
                66048)
            .arg(0, stringOrBinary, OPT, EMPTY)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(ParseXml.makeOptionsParameter(40)));

        register("parse-xml-fragment", 1, 2, e => e
            .populate(() => new ParseXmlFragment(),
                NodeKindType.DOCUMENT,
                OPT,
                66048)
            .arg(0, stringOrBinary, OPT, EMPTY)
            .arg(1, ANY_MAP_TYPE, OPT, null)
            .setOptionDetails(ParseXmlFragment.makeOptionsParameter(40)));

        // A sequence, a single item and a single integer, ending in OPTIONAL_BOOLEAN, with no
        // withAcceptReducedArity. It is used only by partition.
        SpecificFunctionType partitionFunctionType = new SpecificFunctionType(new SequenceType[]{
            SequenceType.ANY_SEQUENCE, SequenceType.SINGLE_ITEM, SequenceType.SINGLE_INTEGER, SequenceType.OPTIONAL_BOOLEAN
        });

        // Both arguments carry INS: the items with STAR and the function with ONE. The result is
        // any number of arrays whose members are each any sequence.
        register("partition", 2, e => e
            .populate(() => new Partition(),
                new ArrayItemType(SequenceType.ANY_SEQUENCE),
                STAR,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR|INS, null)
            .arg(1, partitionFunctionType, ONE|INS, null));

        register("parse-QName", 1, e => e
            .populate(() => new ParseQNameFn(),
                BuiltInAtomicType.QNAME,
                OPT,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));

        // Both arities build RandomNumberGenerator and return exactly one RETURN_TYPE value. Arity
        // 1 adds an optional atomic argument.
        register("random-number-generator", 0, e => e
            .populate(() => new RandomNumberGenerator(),
                RandomNumberGenerator.RETURN_TYPE,
                ONE,
                LATE));
        register("random-number-generator", 1, e => e
            .populate(() => new RandomNumberGenerator(),
                RandomNumberGenerator.RETURN_TYPE,
                ONE,
                LATE)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, OPT, null));

        // remove and subsequence share integer 257 and a TRA-flagged item sequence with EMPTY as
        // its fifth value. remove takes any number of integer positions.
        register("remove", 2, e => e
            .populate(() => new Remove(),
                Type.ITEM_TYPE,
                STAR,
                257)
            .arg(0, Type.ITEM_TYPE, STAR|TRA, EMPTY)
            .arg(1, BuiltInAtomicType.INTEGER, STAR, null));

        // The factory calls Replace.make40() on each invocation instead of a constructor. The
        // third argument may be a string or a replaceAction function. The pair 2, 4 lets both it
        // and the flags string be omitted.
        register("replace", 2, 4, e => e
            .populate(() => Replace.make40(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, StringValue.EMPTY_STRING)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, ChoiceItemType.of(BuiltInAtomicType.STRING, replaceAction), OPT, null)
            .arg(3, BuiltInAtomicType.STRING, OPT, null));

        // The count is NON_NEGATIVE_INTEGER and exactly one. A count of 0 is within the declared
        // type, while -1 is not.
        register("replicate", 2, e => e
            .populate(() => new Replicate(),
                AnyItemType.INSTANCE,
                STAR,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, BuiltInAtomicType.NON_NEGATIVE_INTEGER, ONE, null));

        // Both strings are OPT, and the integer slot holds CARD0 like the format-date family.
        register("resolve-uri", 2, e => e
            .populate(() => new ResolveURI(),
                BuiltInAtomicType.ANY_URI,
                OPT,
                CARD0)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        // The third argument must be one of nine enumerated strings, from toward-zero to
        // half-to-even. A call with a string outside that list does not match the declared type.
        // round and round-half-to-even both use integer 2 and numeric types in and out.
        register("round", 1, 3, e => e
            .populate(() => new Round(),
                NumericType.getInstance(),
                OPT,
                2)
            .arg(0, NumericType.getInstance(), OPT, EMPTY)
            .arg(1, BuiltInAtomicType.INTEGER, OPT, null)
            .arg(2, EnumerationUnionType.of("toward-zero", "away-from-zero", "floor", "ceiling",
                                            "half-toward-zero", "half-away-from-zero", "half-to-floor", "half-to-ceiling", "half-to-even"), OPT, null));
        register("round-half-to-even", 2, e => e
            .populate(() => new RoundHalfToEven(),
                NumericType.getInstance(),
                OPT,
                2)
            .arg(0, NumericType.getInstance(), OPT, EMPTY)
            .arg(1, BuiltInAtomicType.INTEGER, OPT, null));

        register("schema-type", 1, e => e
            .populate(() => new SchemaTypeFn(),
                schemaTypeRecord,
                OPT,
                0)
            .arg(0, BuiltInAtomicType.QNAME, ONE, null));

        // Converts at most one decimal into at most one dayTimeDuration, by declared type.
        register("seconds", 1, e => e
            .populate(() => new SecondsFn(),
                BuiltInAtomicType.DAY_TIME_DURATION,
                OPT,
                0)
            .arg(0, BuiltInAtomicType.DECIMAL, OPT, null));

        register("seconds-from-dateTime", 1, e => e
            .populate(() => new AccessorFn.SecondsFromDateTime(),
                BuiltInAtomicType.DECIMAL,
                OPT,
                0)
            .arg(0, chronoType, OPT, EMPTY));

        // Same zero- and one-argument pairing as jvalue. The one-argument Siblings_1 takes an OPT
        // GNode and uses integer 0.
        register("siblings", 0, e => e
            .populate(() => new ContextItemAccessorFunction(),
                AnyGNodeType.getInstance(),
                STAR,
                516));
        register("siblings", 1, e => e
            .populate(() => new Siblings_1(),
                AnyGNodeType.getInstance(),
                STAR,
                0)
            .arg(0, AnyGNodeType.getInstance(), OPT, null));

        // The pair 1, 4 allows the three integer arguments to be left off. Each integer is also
        // OPT, so an empty value can be passed in their place.
        register("slice", 1, 4, e => e
            .populate(() => new Slice(),
                AnyItemType.INSTANCE,
                STAR,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, BuiltInAtomicType.INTEGER, OPT, null)
            .arg(2, BuiltInAtomicType.INTEGER, OPT, null)
            .arg(3, BuiltInAtomicType.INTEGER, OPT, null));

        register("some", 1, e => e
            .populate(() => new SomeFn(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, BooleanValue.FALSE));
        register("some", 2, e => e
            .populate(() => new SomeFn(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, BooleanValue.FALSE)
            .arg(1, predicate2, OPT, null));

        // Two single items and a SINGLE_INTEGER. sort-with requires one or more comparators
        // (PLUS), with no reduced-arity marking.
        SpecificFunctionType comparator = new SpecificFunctionType(new SequenceType[] {
            SequenceType.SINGLE_ITEM, SequenceType.SINGLE_ITEM, SequenceType.SINGLE_INTEGER});

        // The three sorting entries take different key shapes. sort takes exactly one ft function
        // after an optional collation string. sort-by takes any number of SortBy.sortKeyRecord
        // values at the fixed arity 2, 2. sort-with takes comparators.
        register("sort", 3, e => e
            .populate(() => new Sort(),
                AnyItemType.INSTANCE,
                STAR,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, ft, ONE, null));
        register("sort-by", 2, 2, e => e
            .populate(() => new SortBy(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, SortBy.sortKeyRecord, STAR, null));
        register("sort-with", 2, e => e
            .populate(() => new SortWith(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, comparator, PLUS, null));

        register("starts-with", 3, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                8)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, BooleanValue.TRUE)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));
        register("starts-with-subsequence", 2, e => e
            .populate(() => new StartsWithSequence(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, BooleanValue.FALSE));
        register("starts-with-subsequence", 3, e => e
            .populate(() => new StartsWithSequence(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, AnyItemType.INSTANCE, STAR, BooleanValue.FALSE)
            .arg(2, compareFnType, OPT, null));

        // The fifth value of the sequence argument is the empty string, and the separator is an
        // optional string.
        register("string-join", 2, e => e
            .populate(() => new StringJoin(),
                BuiltInAtomicType.STRING,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, StringValue.EMPTY_STRING)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        register("string-length", 1, e => e
            .populate(() => new StringLength_1(),
                BuiltInAtomicType.INTEGER,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.ANY_ATOMIC, OPT, null));

        // Start and length are numeric, with the length OPT, and the integer and flags match
        // remove.
        register("subsequence", 3, e => e
            .populate(() => new Subsequence_3(),
                Type.ITEM_TYPE,
                STAR,
                257)
            .arg(0, Type.ITEM_TYPE, STAR|TRA, EMPTY)
            .arg(1, NumericType.getInstance(), ONE, null)
            .arg(2, NumericType.getInstance(), OPT, null));
        // Both predicates use the predicate2 shape and are OPT. The pair 1, 3 lets either or both
        // be omitted.
        register("subsequence-where", 1, 3, e => e
            .populate(() => new SubsequenceWhere(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, predicate2, OPT, null)
            .arg(2, predicate2, OPT, null));
        register("substring-after", 3, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.STRING,
                ONE,
                8)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));
        register("substring-before", 3, e => e
            .populate(() => new CollatingFunctionFree(),
                BuiltInAtomicType.STRING,
                ONE,
                8)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));

        register("take-while", 1, 2, e => e
            .populate(() => new TakeWhile(),
                AnyItemType.INSTANCE,
                STAR,
                LATE)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, predicate2, ONE, null));

        register("timezone-from-dateTime", 1, e => e
            .populate(() => new AccessorFn.TimezoneFromDateTime(),
                BuiltInAtomicType.DAY_TIME_DURATION,
                OPT,
                0)
            .arg(0, chronoType, OPT, EMPTY));

        // The two arities use different classes: RegexFunctionSansFlags without flags, Tokenize_3
        // with a third optional string.
        register("tokenize", 2, e => e
            .populate(() => new RegexFunctionSansFlags(),
                BuiltInAtomicType.STRING,
                STAR,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));
        register("tokenize", 3, e => e
            .populate(() => new Tokenize_3(),
                BuiltInAtomicType.STRING,
                STAR,
                0)
            .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));
        // Shares integer 513 and TRA on its input sequence with filter and identity. The label
        // string is optional by both the 1, 2 pair and OPT.
        register("trace", 1, 2, e => e
            .populate(() => new Trace(),
                Type.ITEM_TYPE,
                STAR,
                513)
            .arg(0, Type.ITEM_TYPE, STAR|TRA, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));

        // The start node is OPT with EmptySequence.INSTANCE as its fifth value. The navigator
        // function is required.
        register("transitive-closure", 2, e => e
            .populate(() => new TransitiveClosure(),
                AnyGNodeType.getInstance(),
                STAR,
                0)
            .arg(0, AnyGNodeType.getInstance(), OPT, EmptySequence.INSTANCE)
            .arg(1, navigator, ONE, null));
        register("trunk", 1, e => e
            .populate(() => new Trunk(),
                AnyItemType.INSTANCE,
                STAR,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, EmptySequence.INSTANCE));

        // The pair 0, 1 allows no argument. A given argument must be a non-negative integer, and
        // the result is exactly one DATE_TIME_STAMP.
        register("unix-dateTime", 0, 1, e => e
            .populate(() => new UnixDateTime(),
                BuiltInAtomicType.DATE_TIME_STAMP,
                ONE,
                0)
            .arg(0, BuiltInAtomicType.NON_NEGATIVE_INTEGER, OPT, EmptySequence.INSTANCE));

        // Shares integer 520 with doc and the unparsed-text entries. It returns at most one
        // base64Binary.
        register("unparsed-binary", 1, e => e
            .populate(() => new UnparsedBinary(),
                BuiltInAtomicType.BASE64_BINARY,
                OPT,
                520)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));

        // A string-or-map choice shared by unparsed-text, unparsed-text-available and
        // unparsed-text-lines, all at arity 2 with integer 520.
        ItemType mapOrString = ChoiceItemType.of(BuiltInAtomicType.STRING, ANY_MAP_TYPE);

        register("unparsed-text", 2, e => e
            .populate(() => new UnparsedText(),
                BuiltInAtomicType.STRING,
                OPT,
                520)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, mapOrString, OPT, null));
        register("unparsed-text-available", 2, e => e
            .populate(() => new UnparsedTextAvailable(),
                BuiltInAtomicType.BOOLEAN,
                ONE,
                520)
            .arg(0, BuiltInAtomicType.STRING, OPT, BooleanValue.FALSE)
            .arg(1, mapOrString, OPT, null));
        register("unparsed-text-lines", 2, e => e
            .populate(() => new UnparsedTextLines(),
                BuiltInAtomicType.STRING,
                STAR,
                520)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, mapOrString, OPT, null));

        // Same ErrorType and SIDE result as message. The pair 0, 1 allows the item argument to be
        // omitted.
        register("void", 0, 1, e => e
            .populate(() => new VoidFn(),
                ErrorType.getInstance(),
                SIDE,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null));

        // The predicate comes before the action, the reverse of do-until.
        register("while-do", 3, e => e
            .populate(() => new WhileDoFn(),
                AnyItemType.INSTANCE,
                STAR,
                0)
            .arg(0, AnyItemType.INSTANCE, STAR, null)
            .arg(1, valuePredicate, ONE, null)
            .arg(2, valueAction, ONE, null));

        // Both arguments carry ABS, the node with EMPTY as its fifth value. The result is at most
        // one string, and it is LATE like json-doc.
        register("xml-to-json", 2, e => e
            .populate(() => new XMLToJsonFn(),
                BuiltInAtomicType.STRING,
                OPT,
                LATE)
            .arg(0, AnyXNodeType.getInstance(), OPT | ABS, EMPTY)
            .arg(1, ANY_MAP_TYPE, OPT | ABS, null)
            .setOptionDetails(XMLToJsonFn.makeOptionsParameter(40)));
        // The pair 0, 1 allows no options map. A given map is flagged ABS, and its option details
        // come from XsdValidator.makeOptionsParameter() with no argument.
        register("xsd-validator", 0, 1, e => e
            .populate(() => new XsdValidator(),
                XsdValidator.RETURN_TYPE,
                ONE,
                LATE)
            .arg(0, ANY_MAP_TYPE, OPT | ABS, null)
            .setOptionDetails(XsdValidator.makeOptionsParameter()));

        // Like the day, hours, minutes and month accessors, it takes chronoType as OPT with EMPTY
        // as its fifth value and returns an OPT INTEGER.
        register("year-from-dateTime", 1, e => e
            .populate(() => new AccessorFn.YearFromDateTime(),
                BuiltInAtomicType.INTEGER,
                OPT,
                0)
            .arg(0, chronoType, OPT, EMPTY));
    }
}
