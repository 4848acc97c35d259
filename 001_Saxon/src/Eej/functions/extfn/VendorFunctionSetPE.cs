/*
 * Registers the functions of the saxon namespace, taking everything from VendorFunctionSetHE and
 * then adding a further set of entries, and implements part of them as nested SystemFunction
 * subclasses. The constructor runs init, which calls register once per name and arity. Each call's
 * lambda supplies a factory for the implementing object, together with the declared result type,
 * cardinality, properties and argument types. Each nested class overrides call, which receives the
 * evaluation context and the argument sequences and returns a Sequence. The binary and string
 * conversions share the static helpers normalizeEncodingName, decodeString, toByteArray and
 * checkBytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Singulink.Numerics;
using ICU4N.Text;
using Saxon.Eej.functions.qt4;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.number;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using SequenceType = Saxon.Hej.value.SequenceType;
using StructuredQName = Saxon.Hej.om.StructuredQName;

namespace Saxon.Eej.functions.extfn
{


    /// <summary>
    /// Vendor functions supplied in Saxon-PE. These are non-standard functions
    /// remaining from earlier releases. Mostly they are retained for use by the XSLT
    /// and XQuery formatters.
    /// </summary>
    public class VendorFunctionSetPE : BuiltInFunctionSet
    {

        /// <summary>
        /// Function type built from the sequence types single-item and single-boolean. It is shared
        /// as the type of the last argument of group-starting, items-after, items-from,
        /// items-before, items-until and the two-argument leading.
        /// </summary>
        private static readonly SpecificFunctionType predicate = new SpecificFunctionType(
                new SequenceType[]{SequenceType.SINGLE_ITEM, SequenceType.SINGLE_BOOLEAN});

        /**
        * The singular instance of this class
        */
        private static readonly VendorFunctionSetPE INSTANCE = new VendorFunctionSetPE();

        /**
         * Get the singular instance of this function library (which is stateless, and therefore
         * immutable)
         *
         * @return the singular instance
         */

        public static VendorFunctionSetPE getInstance()
        {
            // Every caller gets the same object, so the registrations done in the constructor are
            // shared.
            return INSTANCE;
        }

        /**
         * Constructor
         */

        public VendorFunctionSetPE()
        {
            // All registration happens during construction, so an instance is fully populated
            // before any lookup reaches it.
            init();
        }

        private void init()
        {
            // Imported before the local registrations, so the functions of VendorFunctionSetHE
            // also appear in this set under the saxon namespace.
            importFunctionSet(VendorFunctionSetHE.getInstance());

            // Pattern for every entry: register gives the local name and arity. populate gives a
            // factory for a fresh implementing object, the result item type, the result
            // cardinality (OPT, ONE or STAR) and a properties value. Each arg call declares one
            // argument by position, item type, cardinality and a value for an empty argument, with
            // null where none is declared.
            register("adjust-to-civil-time", 2, (e) => e
                    .populate(() => new AdjustToCivilTime(), BuiltInAtomicType.DATE_TIME, OPT, LATE)
                    .arg(0, BuiltInAtomicType.DATE_TIME, OPT, null)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null));

            // The implementation produces one integer per byte, so the result is declared STAR
            // even though the input is exactly one binary value.
            register("base64Binary-to-octets", 1, (e) => e
                    .populate(() => new Base64BinaryToOctets(), BuiltInAtomicType.INTEGER, STAR, 0)
                    .arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null));

            // EMPTY is declared for the binary argument, and Base64BinaryToString.call also checks
            // for a null head itself.
            register("base64Binary-to-string", 2, (e) => e
                    .populate(() => new Base64BinaryToString(), BuiltInAtomicType.STRING, OPT, 0)
                    .arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, EMPTY)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null));

            register("characters", 1, (e) => e
                    .populate(() => new CharactersFn(), BuiltInAtomicType.STRING, STAR, 0)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null));

            // The zero-argument form reads the context item through ContextItemAccessorFunction,
            // while the one-argument form below uses ColumnNumber with an explicit node.
            register("column-number", 0, (e) => e
                    .populate(() => new ContextItemAccessorFunction(), BuiltInAtomicType.INTEGER, ONE, 516));

            register("column-number", 1, (e) => e
                    .populate(() => new ColumnNumber(), BuiltInAtomicType.INTEGER, OPT, 0)
                    .arg(0, AnyXNodeType.getInstance(), OPT, EMPTY));

            // Result is an external object wrapping a compiled XQueryExpression, which is the
            // argument type of the query functions registered further down.
            register("compile-query", 1, (e) => e
                    .populate(() => new CompileQuery(), JavaExternalObjectType.of(typeof(Saxon.Hej.query.XQueryExpression)), OPT, 0)
                    .arg(0, BuiltInAtomicType.STRING, OPT, null));

            // Result wraps a PreparedStylesheet, which is the first argument type of both
            // transform arities.
            register("compile-stylesheet", 1, (e) => e
                    .populate(() => new CompileStylesheet(), JavaExternalObjectType.of(typeof(PreparedStylesheet)), ONE, 0)
                    .arg(0, NodeKindType.DOCUMENT, ONE, null));

            // Function type built from two ANY_SEQUENCE entries. It serves both as the result type
            // of compose and as the type of each of its zero-or-more arguments.
            ItemType anyArityOneFunction = new SpecificFunctionType(
                    new SequenceType[]{SequenceType.ANY_SEQUENCE, SequenceType.ANY_SEQUENCE});

            register("compose", 1, (e) => e
                    .populate(() => new Compose(), anyArityOneFunction, ONE, 8)
                    .arg(0, anyArityOneFunction, STAR, null));

            // The configuration, controller and context accessors all return external objects
            // whose declared type names the wrapped .NET class.
            register("configuration", 0, (e) => e
                    .populate(() => new ConfigurationFn(), JavaExternalObjectType.of(typeof(Configuration)), ONE, LATE));

            register("context", 0, (e) => e
                    .populate(() => new ContextFn(), JavaExternalObjectType.of(typeof(XPathContext)), ONE, 516));

            register("controller", 0, (e) => e
                    .populate(() => new ControllerFn(), JavaExternalObjectType.of(typeof(Controller)), ONE, LATE));

            register("current-mode-name", 0, (e) => e
                    .populate(() => new CurrentModeName(), BuiltInAtomicType.QNAME, OPT, 516));

            // The four-argument deep-equal takes two arbitrary sequences, an optional string and a
            // required string.
            register("deep-equal", 4, (e) => e
                    .populate(() => new SaxonDeepEqual(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR, null)
                    .arg(1, AnyItemType.INSTANCE, STAR, null)
                    .arg(2, BuiltInAtomicType.STRING, OPT, null)
                    .arg(3, BuiltInAtomicType.STRING, ONE, null));

            // The two operands may be empty, with EMPTY declared for them. The integer third
            // argument must always be present.
            register("decimal-divide", 3, (e) => e
                    .populate(() => new DecimalDivide(), BuiltInAtomicType.DECIMAL, OPT, 0)
                    .arg(0, BuiltInAtomicType.DECIMAL, OPT, EMPTY)
                    .arg(1, BuiltInAtomicType.DECIMAL, OPT, EMPTY)
                    .arg(2, BuiltInAtomicType.INTEGER, ONE, null));

            register("discard-document", 1, (e) => e
                    .populate(() => new DiscardDocument(), NodeKindType.DOCUMENT, OPT, 0)
                    .arg(0, NodeKindType.DOCUMENT, OPT, null));

            // EQName is registered with the name in mixed case, as it stands.
            register("EQName", 1, (e) => e
                    .populate(() => new EQName(), BuiltInAtomicType.QNAME, OPT, 0)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY));

            // The argument is declared ONE but still carries EMPTY as its empty-argument value.
            register("escape-NCName", 1, (e) => e
                    .populate(() => new EscapeNCName(), BuiltInAtomicType.NCNAME, ONE, 0)
                    .arg(0, BuiltInAtomicType.STRING, ONE, EMPTY));

            // The four-parameter register form declares a range of arities, 1 to 10 here. Position
            // 0 must be a prepared expression object, which is what the expression function
            // returns.
            register("eval", 1, 10, (e) => {
                var se = e.populate(() => new Eval(), AnyItemType.INSTANCE, STAR, 4);
                se.arg(0, JavaExternalObjectType.of(typeof(Evaluate.PreparedExpression)), ONE, null);
                // Positions 1 through 9 are declared as arbitrary sequences, so a call may pass up
                // to nine extra values of any type.
                for (int i = 1; i <= 9; i++)
                {
                    se.arg(i, AnyItemType.INSTANCE, STAR, null);
                }
            });

            // Same arity range and loop as eval, but position 0 is a string, so the expression
            // text is supplied directly instead of being prepared first by expression.
            register("evaluate", 1, 10, (e) => {
                var se = e.populate(() => new Evaluate(), AnyItemType.INSTANCE, STAR, 4);
                se.arg(0, BuiltInAtomicType.STRING, ONE, null);
                for (int i = 1; i <= 9; i++)
                {
                    se.arg(i, AnyItemType.INSTANCE, STAR, null);
                }
            });

            // Both expression arities share ExpressionFn. The second form adds an element
            // argument.
            register("expression", 1, (e) => e
                    .populate(() => new ExpressionFn(), JavaExternalObjectType.of(typeof(Evaluate.PreparedExpression)), ONE, LATE)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null));

            register("expression", 2, (e) => e
                    .populate(() => new ExpressionFn(), JavaExternalObjectType.of(typeof(Evaluate.PreparedExpression)), ONE, LATE)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null)
                    .arg(1, NodeKindType.ELEMENT, ONE, null));

            // The result type comes from FunctionAnnotations.RETURN_TYPE rather than being written
            // out here.
            register("function-annotations", 1, (e) => e
                    .populate(() => new FunctionAnnotations(), FunctionAnnotations.RETURN_TYPE, STAR, 0)
                    .arg(0, AnyFunctionType.INSTANCE, ONE, null));

            // The second argument is a function type built from single-item, single-integer and
            // optional-item, and the argument itself is optional.
            register("generate-sequence", 2, (e) => e
                    .populate(() => new GenerateSequence(), AnyItemType.getInstance(), STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, ONE, null)
                    .arg(1, new SpecificFunctionType(new SequenceType[]{SequenceType.SINGLE_ITEM, SequenceType.SINGLE_INTEGER, SequenceType.OPTIONAL_ITEM}), OPT, null));

            // get-context and the earlier context entry both return the live XPathContext. They
            // are implemented by GetContext and ContextFn, which wrap it differently.
            register("get-context", 0, (e) => e
                    .populate(() => new GetContext(), JavaExternalObjectType.of(typeof(XPathContext)), ONE, 516));

            // The argument is optional with EMPTY declared. GetPseudoAttribute still requires a
            // context item.
            register("get-pseudo-attribute", 1, (e) => e
                    .populate(() => new GetPseudoAttribute(), BuiltInAtomicType.STRING, OPT, 516)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY));

            // The result is zero or more arrays, each built by GroupStarting.
            register("group-starting", 2, (e) => e
                    .populate(() => new GroupStarting(), ArrayItemType.ANY_ARRAY_TYPE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR, EMPTY)
                    .arg(1, predicate, ONE, EMPTY));

            // Both node sequences are declared STAR with no empty value, so an empty sequence is
            // passed through to HasSameNodes, which compares the two in step.
            register("has-same-nodes", 2, (e) => e
                    .populate(() => new HasSameNodes(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                    .arg(0, AnyXNodeType.getInstance(), STAR, null)
                    .arg(1, AnyXNodeType.getInstance(), STAR, null));

            register("hexBinary-to-octets", 1, (e) => e
                    .populate(() => new HexBinaryToOctets(), BuiltInAtomicType.INTEGER, STAR, 0)
                    .arg(0, BuiltInAtomicType.HEX_BINARY, ONE, null));

            register("hexBinary-to-string", 2, (e) => e
                    .populate(() => new HexBinaryToString(), BuiltInAtomicType.STRING, OPT, 0)
                    .arg(0, BuiltInAtomicType.HEX_BINARY, OPT, EMPTY)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null));

            // The cardinality and the INS option are combined with bitwise OR, so options travel
            // in the same int as the cardinality.
            register("in-scope-namespaces", 1, (e) => e
                    .populate(() => new InScopeNamespacesFn(), AnyFunctionType.INSTANCE, ONE, 0)
                    .arg(0, NodeKindType.ELEMENT, ONE | INS, null));

            register("in-summer-time", 2, (e) => e
                    .populate(() => new InSummerTime(), BuiltInAtomicType.BOOLEAN, OPT, LATE)
                    .arg(0, BuiltInAtomicType.DATE_TIME, ONE, null)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null));

            register("is-defaulted", 1, (e) => e
                    .populate(() => new IsDefaulted(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                    .arg(0, AnyXNodeType.getInstance(), ONE, null));

            // items-after and items-from share the ItemsStarting family, and items-before and
            // items-until share ItemsEnding. All four take the sequence with STAR combined with
            // TRA, plus the shared predicate type.
            register("items-after", 2, (e) => e
                    .populate(() => new ItemsStarting.ItemsAfter(), AnyItemType.INSTANCE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR | TRA, EMPTY)
                    .arg(1, predicate, ONE, EMPTY));

            register("items-from", 2, (e) => e
                    .populate(() => new ItemsStarting.ItemsFrom(), AnyItemType.INSTANCE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR | TRA, EMPTY)
                    .arg(1, predicate, ONE, EMPTY));

            register("items-before", 2, (e) => e
                    .populate(() => new ItemsEnding.ItemsBefore(), AnyItemType.INSTANCE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR | TRA, EMPTY)
                    .arg(1, predicate, ONE, EMPTY));

            register("items-until", 2, (e) => e
                    .populate(() => new ItemsEnding.ItemsUntil(), AnyItemType.INSTANCE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR | TRA, EMPTY)
                    .arg(1, predicate, ONE, EMPTY));

            // key-map takes a key name string, a node and two optional atomic values, and returns
            // a map.
            register("key-map", 4, (e) => e
                    .populate(() => new KeyMap(), MapType.ANY_MAP_TYPE, ONE, LATE)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null)
                    .arg(1, AnyXNodeType.getInstance(), ONE, null)
                    .arg(2, BuiltInAtomicType.ANY_ATOMIC, OPT, null)
                    .arg(3, BuiltInAtomicType.ANY_ATOMIC, OPT, null));

            // Both leading arities share Leading. Only the two-argument form takes the predicate.
            register("leading", 1, (e) => e
                    .populate(() => new Leading(), AnyItemType.INSTANCE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR, EMPTY));

            register("leading", 2, (e) => e
                    .populate(() => new Leading(), AnyItemType.INSTANCE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR, EMPTY)
                    .arg(1, predicate, ONE, null));

            // Like column-number, the zero-argument form uses ContextItemAccessorFunction and the
            // one-argument form a dedicated class.
            register("line-number", 0, (e) => e
                    .populate(() => new ContextItemAccessorFunction(), BuiltInAtomicType.INTEGER, ONE, 516));

            register("line-number", 1, (e) => e
                    .populate(() => new LineNumber(), BuiltInAtomicType.INTEGER, OPT, 0)
                    .arg(0, AnyXNodeType.getInstance(), OPT, EMPTY));

            // Function type from any sequence to a single boolean, used only by the three-argument
            // map-search.
            FunctionItemType tester = new SpecificFunctionType(
                    new SequenceType[]{SequenceType.ANY_SEQUENCE},
                    SequenceType.SINGLE_BOOLEAN);

            // The search key is declared ONE combined with ABS, and the input STAR combined with
            // INS.
            register("map-search", 2, (e) => e
                    .populate(() => new MapSearch(), MapType.ANY_MAP_TYPE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR | INS, null)
                    .arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE | ABS, null));

            register("map-search", 3, (e) => e
                    .populate(() => new MapSearch(), MapType.ANY_MAP_TYPE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR | INS, null)
                    .arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE | ABS, null)
                    .arg(2, tester, ONE | INS, null));

            // message-count and namespace-node share the properties value 8704, which also appears
            // on timestamp.
            register("message-count", 1, (e) => e
                    .populate(() => new MessageCount(), BuiltInAtomicType.INTEGER, ONE, 8704)
                    .arg(0, BuiltInAtomicType.QNAME, OPT, null));

            register("namespace-node", 2, (e) => e
                    .populate(() => new NamespaceNodeFn(), NodeKindType.NAMESPACE, ONE, 8704)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null));

            // Local union of string and QName, so new-attribute and new-element accept the name
            // either as a lexical string or as a ready QName.
            LocalUnionType stringOrQName = LocalUnionType.of(BuiltInAtomicType.STRING, BuiltInAtomicType.QNAME);

            // The new-* constructors all share the properties value 74240 and each returns exactly
            // one node of the matching kind.
            register("new-attribute", 2, (e) => e
                    .populate(() => new NewAttribute(), NodeKindType.ATTRIBUTE, ONE, 74240)
                    .arg(0, stringOrQName, ONE, null)
                    .arg(1, BuiltInAtomicType.STRING, OPT, null));

            register("new-comment", 1, (e) => e
                    .populate(() => new NewComment(), NodeKindType.COMMENT, ONE, 74240)
                    .arg(0, BuiltInAtomicType.STRING, OPT, null));

            register("new-document", 1, (e) => e
                    .populate(() => new NewDocument(), NodeKindType.DOCUMENT, ONE, 74240)
                    .arg(0, AnyItemType.INSTANCE, STAR, null));

            register("new-element", 2, (e) => e
                    .populate(() => new NewElement(), NodeKindType.ELEMENT, ONE, 74240)
                    .arg(0, stringOrQName, ONE, null)
                    .arg(1, AnyItemType.INSTANCE, STAR, null));

            register("new-namespace", 2, (e) => e
                    .populate(() => new NewNamespace(), NodeKindType.NAMESPACE, ONE, 74240)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null));

            // The data argument of new-processing-instruction is declared as zero or more strings.
            register("new-processing-instruction", 2, (e) => e
                    .populate(() => new NewProcessingInstruction(), NodeKindType.PROCESSING_INSTRUCTION, ONE, 74240)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null)
                    .arg(1, BuiltInAtomicType.STRING, STAR, null));

            register("new-text", 1, (e) => e
                    .populate(() => new NewText(), NodeKindType.TEXT, ONE, 74240)
                    .arg(0, BuiltInAtomicType.STRING, OPT, null));

            // Both octets-to-* entries take integer* and rely on toByteArray to reject values
            // outside 0–255.
            register("octets-to-base64Binary", 1, (e) => e
                    .populate(() => new OctetsToBase64Binary(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
                    .arg(0, BuiltInAtomicType.INTEGER, STAR, null));

            register("octets-to-hexBinary", 1, (e) => e
                    .populate(() => new OctetsToHexBinary(), BuiltInAtomicType.HEX_BINARY, ONE, 0)
                    .arg(0, BuiltInAtomicType.INTEGER, STAR, null));

            register("parse", 1, (e) => e
                    .populate(() => new Parse(), NodeKindType.DOCUMENT, ONE, 66048)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY));

            // The two-argument parse adds an options map, whose option details come from
            // SaxonDoc.makeOptionsParameter.
            register("parse", 2, (e) => e
                    .populate(() => new Parse(), NodeKindType.DOCUMENT, ONE, 66048)
                    .arg(0, BuiltInAtomicType.STRING, OPT, EMPTY)
                    .arg(1, MapType.ANY_MAP_TYPE, ONE, EMPTY).setOptionDetails(SaxonDoc.makeOptionsParameter(40)));

            // parse-XPath takes the expression text, an optional string and an optional item, and
            // returns a document node.
            register("parse-XPath", 3, (e) => e
                    .populate(() => new ParseXPath(), NodeKindType.DOCUMENT, ONE, LATE)
                    .arg(0, BuiltInAtomicType.STRING, ONE, EMPTY)
                    .arg(1, BuiltInAtomicType.STRING, OPT, null)
                    .arg(2, AnyItemType.INSTANCE, OPT, null));

            register("print-stack", 0, (e) => e
                    .populate(() => new PrintStack(), BuiltInAtomicType.STRING, ONE, 516));

            // The one-argument query carries the properties value 516, while the two- and
            // three-argument forms use LATE.
            register("query", 1, (e) => e
                    .populate(() => new QueryFn(), AnyItemType.INSTANCE, STAR, 516)
                    .arg(0, JavaExternalObjectType.of(typeof(Saxon.Hej.query.XQueryExpression)), OPT, EMPTY));

            register("query", 2, (e) => e
                    .populate(() => new QueryFn(), AnyItemType.INSTANCE, STAR, LATE)
                    .arg(0, JavaExternalObjectType.of(typeof(Saxon.Hej.query.XQueryExpression)), OPT, EMPTY)
                    .arg(1, AnyItemType.INSTANCE, ONE, null));

            register("query", 3, (e) => e
                    .populate(() => new QueryFn(), AnyItemType.INSTANCE, STAR, LATE)
                    .arg(0, JavaExternalObjectType.of(typeof(Saxon.Hej.query.XQueryExpression)), OPT, EMPTY)
                    .arg(1, AnyItemType.INSTANCE, ONE, null)
                    .arg(2, AnyXNodeType.getInstance(), STAR, null));

            // Reads a resource named by a string and returns it as xs:base64Binary.
            register("read-binary-resource", 1, (e) => e
                    .populate(() => new ReadBinaryResource(), BuiltInAtomicType.BASE64_BINARY, ONE, LATE)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null));

            // Function type from one string to one string, shared by both replace-with arities.
            FunctionItemType stringReplacer = new SpecificFunctionType(
                    new SequenceType[]{SequenceType.SINGLE_STRING},
                    SequenceType.SINGLE_STRING);

            // Unlike most entries, an empty first argument maps to the empty string value instead
            // of EMPTY.
            register("replace-with", 3, (e) => e
                    .populate(() => new ReplaceWith(), BuiltInAtomicType.STRING, ONE, 0)
                    .arg(0, BuiltInAtomicType.STRING, OPT, StringValue.EMPTY_STRING)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null)
                    .arg(2, stringReplacer, ONE, null));

            register("replace-with", 4, (e) => e
                    .populate(() => new ReplaceWith(), BuiltInAtomicType.STRING, ONE, 0)
                    .arg(0, BuiltInAtomicType.STRING, OPT, StringValue.EMPTY_STRING)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null)
                    .arg(2, stringReplacer, ONE, null)
                    .arg(3, BuiltInAtomicType.STRING, ONE, null));

            // serialize takes one node and one further item.
            register("serialize", 2, (e) => e
                    .populate(() => new Serialize(), BuiltInAtomicType.STRING, ONE, 0)
                    .arg(0, AnyXNodeType.getInstance(), ONE, null)
                    .arg(1, AnyItemType.INSTANCE, ONE, null));

            // SaxonSlice selects from the first sequence using zero or more integers.
            register("slice", 2, (e) => e
                    .populate(() => new SaxonSlice(), AnyItemType.INSTANCE, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR, null)
                    .arg(1, BuiltInAtomicType.INTEGER, STAR, null));

            // The input string is optional with no empty value declared, so empty input reaches
            // the call, which returns an empty sequence.
            register("string-to-hexBinary", 2, (e) => e
                    .populate(() => new StringToHexBinaryFn(), BuiltInAtomicType.HEX_BINARY, OPT, 0)
                    .arg(0, BuiltInAtomicType.STRING, OPT, null)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null));

            register("string-to-base64Binary", 2, (e) => e
                    .populate(() => new StringToBase64BinaryFn(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
                    .arg(0, BuiltInAtomicType.STRING, OPT, null)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null));

            // string-to-utf8 requires exactly one string and returns one integer per UTF-8 byte.
            register("string-to-utf8", 1, (e) => e
                    .populate(() => new StringToUTF8(), BuiltInAtomicType.INTEGER, STAR, 0)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null));

            // Both system-id arities share SystemId, which tells them apart by arguments.Length.
            register("system-id", 0, (e) => e
                    .populate(() => new SystemId(), BuiltInAtomicType.STRING, OPT, 516));

            register("system-id", 1, (e) => e
                    .populate(() => new SystemId(), BuiltInAtomicType.STRING, OPT, 0)
                    .arg(0, AnyXNodeType.getInstance(), OPT, EMPTY));

            // Returns a single xs:dateTimeStamp.
            register("timestamp", 0, (e) => e
                    .populate(() => new TimestampFn(), BuiltInAtomicType.DATE_TIME_STAMP, ONE, 8704));

            // Both transform arities share TransformFn. The three-argument form adds an arbitrary
            // sequence.
            register("transform", 2, (e) => e
                    .populate(() => new TransformFn(), NodeKindType.DOCUMENT, OPT, 0)
                    .arg(0, JavaExternalObjectType.of(typeof(PreparedStylesheet)), ONE, null)
                    .arg(1, AnyXNodeType.getInstance(), ONE, null));

            register("transform", 3, (e) => e
                    .populate(() => new TransformFn(), NodeKindType.DOCUMENT, OPT, 0)
                    .arg(0, JavaExternalObjectType.of(typeof(PreparedStylesheet)), ONE, null)
                    .arg(1, AnyXNodeType.getInstance(), ONE, null)
                    .arg(2, AnyItemType.INSTANCE, STAR, null));

            // Map type from QName keys to any sequence. It matches TunnelParamsFn, which keys
            // every entry with a QNameValue.
            MapType parameterMapType = new MapType((PlainType)BuiltInAtomicType.QNAME, SequenceType.ANY_SEQUENCE);

            register("tunnel-params", 0, (e) => e
                    .populate(() => new TunnelParamsFn(), parameterMapType, ONE, LATE));

            // The argument is optional with no empty value, matching the null check in
            // TypeAnnotationFn.call.
            register("type-annotation", 1, (e) => e
                    .populate(() => new TypeAnnotationFn(), BuiltInAtomicType.QNAME, OPT, 0)
                    .arg(0, AnyItemType.INSTANCE, OPT, null));

            register("unescape-NCName", 1, (e) => e
                    .populate(() => new UnescapeNCName(), BuiltInAtomicType.STRING, ONE, 0)
                    .arg(0, BuiltInAtomicType.NCNAME, ONE, EMPTY));

            // The empty-argument value here is EmptySequence.INSTANCE itself, and the properties
            // are CTRL.
            register("unindexed", 1, (e) => e
                    .populate(() => new Unindexed(), AnyItemType.INSTANCE, STAR, CTRL)
                    .arg(0, AnyItemType.INSTANCE, STAR, EmptySequence.INSTANCE));

            // unparsed-entities also uses CTRL and requires exactly one document node.
            register("unparsed-entities", 1, (e) => e
                    .populate(() => new UnparsedEntities(), BuiltInAtomicType.STRING, STAR, CTRL)
                    .arg(0, NodeKindType.DOCUMENT, ONE, null));

            register("valid-character", 1, (e) => e
                    .populate(() => new ValidCharacter(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                    .arg(0, BuiltInAtomicType.INTEGER, ONE, null));

            // The result type is taken from XQueryFn.functionType.
            register("xquery", 1, (e) => e
                    .populate(() => new XQueryFn(), XQueryFn.functionType, ONE, 0)
                    .arg(0, BuiltInAtomicType.STRING, ONE, null));

        }

        /**
         * Get the namespace associated with this function library.
         *
         * @return the namespace associated with this function library. The result will either
         *         be the value of NamespaceConstant.FN or NamespaceConstant.SAXON
         */

        public override NamespaceUri getNamespace()
        {
            // Every entry registered or imported by this set is looked up under this namespace.
            return NamespaceUri.SAXON;
        }

        public override string getConventionalPrefix()
        {
            // Conventional prefix paired with the namespace above.
            return "saxon";
        }


        /// <summary>
        /// Rewrites only the exact, case-sensitive string "UTF8" to "utf-8" and returns every other
        /// name unchanged. For example, "UTF8" becomes "utf-8", while "utf8" and "UTF-8" pass
        /// through as given. Applying it twice gives the same result as once.
        /// </summary>
        private static string normalizeEncodingName(string encoding)
        {
            if (encoding == "UTF8")
            {
                encoding = "utf-8";
            }
            return encoding;
        }

        /// <summary>
        /// Decodes bytes through the .NET Encoding looked up by name, then rejects the text if the
        /// configuration's character checker refuses any character. For example, bytes 0x41 0x42
        /// with "UTF8" are normalised to "utf-8" and yield "AB".
        /// </summary>
        private static StringValue decodeString(XPathContext context, byte[] bytes, string encoding)
        {
            encoding = normalizeEncodingName(encoding);
            // Encoding.GetEncoding resolves the name. The StreamReader reads from an in-memory
            // copy of the bytes, so no external stream is involved.
            StreamReader sr = new StreamReader(new MemoryStream(bytes), Encoding.GetEncoding(encoding));
            // The buffer gets one char slot per input byte, and len below records how many chars
            // the single Read call actually produced.
            char[] cc = new char[bytes.Length];
            int len = sr.Read(cc, 0, cc.Length);
            // Only the first len chars are checked and returned, so unused buffer slots never
            // reach the result.
            checkBytes(cc, 0, len, context.getConfiguration().getValidCharacterChecker());
            return new StringValue(new string(cc, 0, len));
        }

        /// <summary>
        /// Converts an xs:integer* argument into a byte array. The sequence is materialised first
        /// so its length is known before the array is allocated.
        /// </summary>
        private static byte[] toByteArray(Sequence arg)
        {
            GroundedValue val = arg.materialize();
            byte[] arr = new byte[val.getLength()];
            for (int i = 0; i < arr.Length; i++)
            {
                // The cast relies on the declared argument type xs:integer*, so every item is an
                // IntegerValue.
                long j = ((IntegerValue)val.itemAt(i)).longValue();
                // The range check runs before narrowing. For example, (72, 105) gives bytes 0x48
                // 0x69, while 256 or -1 raises SXJX0001 instead of wrapping.
                if (j < 0 || j > 255)
                {
                    throw new XPathException("Integers in input sequence must be in range 0-255", "SXJX0001");
                }
                arr[i] = (byte)j;
            }
            return arr;
        }

        /// <summary>
        /// Tests the chars from start up to end (exclusive). Callers pass 0 and len, so end - start
        /// is the char count.
        /// </summary>
        private static void checkBytes(char[] array, int start, int end, Saxon.Hej.z.IntPredicateProxy checker)
        {
            // Converting to code points first means a surrogate pair is tested as one character
            // rather than as two halves. firstInvalidChar returns -1 when every code point passes
            // the checker.
            int pos = UTF16CharacterSet.firstInvalidChar(StringTool.codePoints(new string(array, start, end - start)), checker);
            if (pos != -1)
            {
                // Any result other than -1 is reported in hex in an error raised with code
                // XTDE1180.
                throw new XPathException("The byte sequence contains a character not allowed by XML (hex " + Utils.intToHexString(pos) + ")").withErrorCode("XTDE1180");
            }
        }




        //==============
        // Begin functions
        //==============

        public class AdjustToCivilTime : SystemFunction
        {

            /// <summary>
            /// An empty input returns empty. A dateTime without a timezone is first given the
            /// implicit timezone, so the civil-time lookup works on a fixed instant.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                DateTimeValue input = (DateTimeValue)arguments[0].head();
                if (input == null)
                {
                    return EmptySequence.INSTANCE;
                }
                if (!input.hasTimezone())
                {
                    input = input.adjustTimezone(context.getImplicitTimezone());
                }
                // The named-zone offset comes back in seconds, while adjustTimezone takes minutes,
                // hence the integer division. For example, 3600 s becomes 60 minutes (+01:00) and
                // 19800 s becomes 330 minutes (+05:30).
                int tz = NamedTimeZone.civilTimeOffsetInSeconds(input, arguments[1].head().getStringValue());
                return input.adjustTimezone(tz / 60);
            }

        }

        /// <summary>
        /// Expands a base64Binary value into one integer item per byte, each typed as
        /// xs:unsignedByte.
        /// </summary>
        public class Base64BinaryToOctets : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                byte[] data = ((Base64BinaryValue)arguments[0].head()).getBinaryValue();
                Item[] octets = new Item[data.Length];
                for (int i = 0; i < octets.Length; i++)
                {
                    // C# bytes are unsigned, so the mask leaves the value in 0–255. For example,
                    // byte 0xFF becomes 255.
                    octets[i] = Int64Value.makeDerived(255 & data[i], BuiltInAtomicType.UNSIGNED_BYTE);
                }
                return new SequenceExtent.Of<Item>(octets);
            }

        }

        public class Base64BinaryToString : SystemFunction
        {

            /// <summary>
            /// Decodes the binary value as text in the named encoding through decodeString, and
            /// returns empty for an empty input.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                try
                {
                    Base64BinaryValue base64 = (Base64BinaryValue)arguments[0].head();
                    if (base64 == null)
                    {
                        return EmptySequence.INSTANCE;
                    }
                    byte[] data = base64.getBinaryValue();
                    string encoding = arguments[1].head().getStringValue();
                    return decodeString(context, data, normalizeEncodingName(encoding));
                }
                catch (IOException e)
                {
                    throw new XPathException(e);
                }
            }
        }

        public class ColumnNumber : SystemFunction
        {

            /// <summary>
            /// Returns the column number exactly as the node reports it, or empty when no node is
            /// supplied.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                NodeInfo node = (NodeInfo)arguments[0].head();
                if (node == null)
                {
                    return EmptySequence.INSTANCE;
                }
                return Int64Value.makeIntegerValue(node.getColumnNumber());
            }
        }

        public class ContextFn : SystemFunction
        {

            /// <summary>
            /// Wraps the live context object itself, with its declared type given explicitly as
            /// XPathContext.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                return new ObjectValue<XPathContext>(context, typeof(XPathContext));
            }

        }

        public class ControllerFn : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // Wraps the controller of the current context.
                return new ObjectValue<Controller>(context.getController(), typeof(Controller));
            }
        }

        public class ConfigurationFn : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // Wraps the configuration reachable from the current context.
                return new ObjectValue<Configuration>(context.getConfiguration(), typeof(Configuration));
            }
        }

        public class CurrentModeName : SystemFunction
        {

            /// <summary>
            /// Returns empty when there is no current mode, and also when the mode's name is null
            /// or equal to UNNAMED_MODE_NAME. Only an explicitly named mode yields a QName.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                Component.M mode = context.getCurrentMode();
                if (mode == null)
                {
                    return EmptySequence.INSTANCE;
                }
                StructuredQName modeName = mode.getActor().getModeName();
                if (modeName == null || modeName.Equals(Mode.UNNAMED_MODE_NAME))
                {
                    return EmptySequence.INSTANCE;
                }
                return new QNameValue(modeName, BuiltInAtomicType.QNAME);
            }

        }

        public class DiscardDocument : SystemFunction
        {

            /// <summary>
            /// The lock on this function object serialises calls on the same instance, so the URI
            /// lookup, destination removal and discard run as one step.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                lock (this)
                {
                    NodeInfo node = (NodeInfo)arguments[0].head();
                    // An empty argument returns empty without touching the document pool.
                    if (node == null)
                    {
                        return EmptySequence.INSTANCE;
                    }
                    Controller controller = context.getController();
                    // The URI is looked up before discard is called. It is then used to remove the
                    // document's key from the XSLT controller's unavailable output destinations.
                    string uri = controller.getDocumentPool().getDocumentURI(node);
                    if (uri != null && controller is XsltController)
                    {
                        ((XsltController)controller).removeUnavailableOutputDestination(new DocumentKey(uri));
                    }
                    // The whole tree containing the node is discarded from the pool, and the same
                    // node is still returned to the caller.
                    controller.getDocumentPool().discard(node.getTreeInfo());
                    return node;
                }
            }

        }

        public class GetContext : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // Same live context as ContextFn, but built with the single-argument ObjectValue
                // constructor.
                return new ObjectValue<XPathContext>(context);
            }
        }

        public class GetPseudoAttribute : SystemFunction
        {

            /// <summary>
            /// Parses the context item's string value as pseudo-attribute text and returns the
            /// named value, or empty when the parser returns null.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // The context item is required even though the function takes an argument. Any
                // item's string value is used, not only that of a processing instruction.
                Item contextItem = context.getContextItem();
                if (contextItem == null)
                {
                    throw new XPathException("The context item for saxon:get-pseudo-attribute() is not set").withXPathContext(context);
                }
                string data = contextItem.getStringValue();
                string pname = arguments[0].head().getStringValue();
                string result = ProcInstParser.getPseudoAttribute(data, pname);
                if (result == null)
                {
                    return EmptySequence.INSTANCE;
                }
                else
                {
                    return new StringValue(result);
                }
            }

        }

        public class HasSameNodes : SystemFunction
        {

            /// <summary>
            /// Compares two node sequences pairwise with NodeInfo.Equals, in order, until the first
            /// sequence ends.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                SequenceIterator p1 = arguments[0].iterate();
                SequenceIterator p2 = arguments[1].iterate();
                // A null iterator is treated as an empty sequence.
                if (p1 == null)
                {
                    p1 = EmptyIterator.INSTANCE;
                }
                if (p2 == null)
                {
                    p2 = EmptyIterator.INSTANCE;
                }
                while (true)
                {
                    NodeInfo n1 = (NodeInfo)p1.next();
                    NodeInfo n2 = (NodeInfo)p2.next();
                    // The result is true only if both sequences end together. For example, (a,b)
                    // against (a,b) is true, (a) against (a,b) is false because n2 is still b, and
                    // (a,b) against (b,a) is false at the first pair.
                    if (n1 == null)
                    {
                        return BooleanValue.get(n2 == null);
                    }
                    if (!n1.Equals(n2))
                    {
                        return BooleanValue.FALSE;
                    }
                }
            }

        }

        public class HexBinaryToOctets : SystemFunction
        {

            /// <summary>
            /// Same expansion as Base64BinaryToOctets, applied to an xs:hexBinary value.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                byte[] data = ((HexBinaryValue)arguments[0].head()).getBinaryValue();
                Item[] octets = new Item[data.Length];
                for (int i = 0; i < octets.Length; i++)
                {
                    octets[i] = Int64Value.makeDerived(255 & data[i], BuiltInAtomicType.UNSIGNED_BYTE);
                }
                return new SequenceExtent.Of<Item>(octets);
            }

        }

        public class HexBinaryToString : SystemFunction
        {

            /// <summary>
            /// Mirrors Base64BinaryToString for hexBinary input: empty input returns empty, and
            /// otherwise the bytes are decoded in the named encoding.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                try
                {
                    HexBinaryValue hex = (HexBinaryValue)arguments[0].head();
                    if (hex == null)
                    {
                        return EmptySequence.INSTANCE;
                    }
                    byte[] data = hex.getBinaryValue();
                    string encoding = arguments[1].head().getStringValue();
                    return decodeString(context, data, normalizeEncodingName(encoding));
                }
                catch (IOException e)
                {
                    throw new XPathException(e);
                }
            }
        }

        public class InSummerTime : SystemFunction
        {

            /// <summary>
            /// No null check is needed because the dateTime argument is declared ONE. A value
            /// without a timezone gets the implicit timezone first, as in AdjustToCivilTime.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                DateTimeValue input = (DateTimeValue)arguments[0].head();
                if (!input.hasTimezone())
                {
                    input = input.adjustTimezone(context.getImplicitTimezone());
                }
                // The lookup returns an Optional. When it is absent the result is empty, which is
                // why the function is declared OPT.
                Saxon.Ejava.util.Optional<bool> isInSummerTime = NamedTimeZone.inSummerTime(input, arguments[1].head().getStringValue());
                if (isInSummerTime.isPresent())
                {
                    return BooleanValue.get(isInSummerTime.get());
                }
                else
                {
                    return EmptySequence.INSTANCE;
                }
            }
        }

        public class IsDefaulted : SystemFunction
        {

            /// <summary>
            /// Only TinyAttributeImpl nodes can report being defaulted. Any other node, including
            /// non-attribute nodes and attributes from other tree models, gives false.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                NodeInfo attribute = (NodeInfo)arguments[0].head();
                bool defaulted = attribute is TinyAttributeImpl && ((TinyAttributeImpl)attribute).isDefaultedAttribute();
                return BooleanValue.get(defaulted);
            }

        }

        public class LineNumber : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                NodeInfo node = (NodeInfo)arguments[0].head();
                if (node == null)
                {
                    return EmptySequence.INSTANCE;
                }
                return Int64Value.makeIntegerValue(node.getLineNumber());
            }
        }

        public class NamespaceNodeFn : SystemFunction
        {

            /// <summary>
            /// Builds a parentless node from a prefix and a URI. An empty prefix is accepted
            /// without checking, while a non-empty prefix must be a valid NCName. For example, "p"
            /// passes and "1p" fails.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                string prefix = arguments[0].head().getStringValue();
                UnicodeString uri = arguments[1].head().getUnicodeStringValue();
                if (prefix.Length != 0)
                {
                    if (!NameChecker.isValidNCName(StringTool.codePoints(prefix)))
                    {
                        throw new XPathException("Namespace prefix " + Err.wrap(prefix) + " is not a valid NCName");
                    }
                }

                // The URI must be non-empty whatever the prefix is.
                if (uri.isEmpty())
                {
                    throw new XPathException("URI of namespace node must not be empty");
                }

                // The Orphan gets the node kind code 13 and a no-namespace name holding the
                // prefix, and its string value is the URI.
                Orphan node = new Orphan(context.getConfiguration());
                node.setNodeKind(13);
                node.setNodeName(new NoNamespaceName(prefix));
                node.setStringValue(uri);
                return node;
            }
        }

        public class OctetsToBase64Binary : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // toByteArray rejects values outside 0–255. An empty input sequence produces a
                // zero-length binary value.
                return new Base64BinaryValue(toByteArray(arguments[0]));
            }

        }

        public class OctetsToHexBinary : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // Same byte conversion as OctetsToBase64Binary, wrapped as hexBinary.
                return new HexBinaryValue(toByteArray(arguments[0]));
            }

        }

        public class PrintStack : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // Returns the diagnostic stack trace for the current context as a single string.
                return new StringValue(Saxon.Hej.lib.StandardDiagnostics.stackTrace(context));
            }
        }

        public class StringToBase64BinaryFn : SystemFunction
        {

            /// <summary>
            /// Encodes the string with the encoding resolved by StringUtils.EncodingForName. Unlike
            /// the decoding path, the name is not passed through normalizeEncodingName.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                try
                {
                    StringValue input = (StringValue)arguments[0].head();
                    if (input == null)
                    {
                        return EmptySequence.INSTANCE;
                    }
                    return new Base64BinaryValue(StringUtils.EncodingForName(((StringValue)arguments[1].head()).getStringValue()).GetBytes(input.getStringValue()));
                }
                catch (IOException e)
                {
                    throw new XPathException(e);
                }
            }
        }

        public class StringToHexBinaryFn : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                try
                {
                    // Same flow as StringToBase64BinaryFn, with the bytes wrapped as hexBinary
                    // instead.
                    StringValue input = (StringValue)arguments[0].head();
                    if (input == null)
                    {
                        return EmptySequence.INSTANCE;
                    }
                    return new HexBinaryValue(StringUtils.EncodingForName(((StringValue)arguments[1].head()).getStringValue()).GetBytes(input.getStringValue()));
                }
                catch (IOException e)
                {
                    throw new XPathException(e);
                }
            }
        }

        public class StringToUTF8 : SystemFunction
        {

            /// <summary>
            /// Walks the string one UTF-16 unit at a time, passing the following unit, or '\0' at
            /// the end, so getUTF8Encoding can see a surrogate pair. Each byte written into the
            /// four-byte buffer becomes a plain integer item. For example, U+00E9 gives 195 and
            /// 169.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                string input = arguments[0].head().getStringValue();
                // Length * 2 is only the starting capacity, and the list grows if more bytes are
                // produced.
                List<IntegerValue> utf = new List<IntegerValue>(input.Length * 2);
                byte[] chars = new byte[4];
                for (int i = 0; i < input.Length; i++)
                {
                    int cnt = UTF8CharacterSet.getUTF8Encoding(input[i], (i + 1 < input.Length ? input[i + 1] : '\0'), chars);
                    for (int j = 0; j < cnt; j++)
                    {
                        utf.Add(new Int64Value(255 & chars[j]));
                    }
                }
                return SequenceExtent.makeSequenceExtent(utf);
            }

        }

        public class SystemId : SystemFunction
        {

            /// <summary>
            /// The zero-arity form takes the node from the context item. The one-argument form uses
            /// its argument.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                NodeInfo node;
                if (arguments.Length == 0)
                {
                    Item item = context.getContextItem();
                    // An absent context item is null and so fails the NodeInfo test, raising
                    // XPDY0002 the same way a non-node item does.
                    if (!(item is NodeInfo))
                    {
                        throw new XPathException("Context item for saxon:system-id is not a node", "XPDY0002");
                    }
                    node = (NodeInfo)item;
                }
                else
                {
                    node = (NodeInfo)arguments[0].head();
                }


                return new StringValue(node.getSystemId());
            }

        }

        public class TunnelParamsFn : SystemFunction
        {

            /// <summary>
            /// Builds a map from tunnel parameter names to their values. A context without tunnel
            /// parameters falls back to the empty set, which yields an empty map.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                ParameterSet tunnelParams = context.getTunnelParameters() ?? ParameterSet.EMPTY_PARAMETER_SET;
                // Values are materialised on the set, and each is materialised again as it enters
                // the map, so the map holds grounded values.
                tunnelParams.materializeValues();
                StructuredQName[] names = tunnelParams.getParameterNames();
                GeneralMapBuilder map = AbstractFixedMap.getBuilder(40);
                for (int i = 0; i < tunnelParams.size(); i++)
                {
                    // names and getValue share the same index i, so each key is paired with its
                    // own value.
                    map.put(new QNameValue(names[i], BuiltInAtomicType.QNAME), tunnelParams.getValue(i).materialize());
                }
                return map.getCompletedMap();
            }

        }

        public class TypeAnnotationFn : SystemFunction
        {

            /// <summary>
            /// Derives a QName from the item's kind. A node gives its schema type name, or empty
            /// when it has none. An atomic value gives its item type name. An external object gives
            /// a name built from its wrapped object's class name.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                Item item = arguments[0].head();
                if (item == null)
                {
                    return EmptySequence.INSTANCE;
                }
                else if (item is NodeInfo)
                {
                    SchemaType type = ((NodeInfo)item).getSchemaType();
                    if (type == null)
                    {
                        return EmptySequence.INSTANCE;
                    }
                    else
                    {
                        return new QNameValue(type.getStructuredQName(), BuiltInAtomicType.QNAME);
                    }
                }
                else if (item is AtomicValue)
                {
                    return new QNameValue(((AtomicValue)item).getItemType().getStructuredQName(), BuiltInAtomicType.QNAME);
                }
                else if (item.getGenre() == Genre.EXTERNAL)
                {
                    // GetType().Name is the short class name without its namespace, and this is
                    // what gets converted to the QName.
                    return new QNameValue(JavaExternalObjectType.classNameToQName(((AnyExternalObject)item).getWrappedObject().GetType().Name), BuiltInAtomicType.QNAME);
                }

                // Any other item, such as a function, map or array, falls through to empty.
                return EmptySequence.INSTANCE;
            }
        }

        public class UnparsedEntities : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // Reads the unparsed entity names from the tree containing the document node. They
                // are copied into strings in the enumerator's order.
                IEnumerator<string> unparsedEntityNames = ((NodeInfo)arguments[0].head()).getTreeInfo().getUnparsedEntityNames();
                IList<StringValue> expandedNames = new List<StringValue>();
                while (unparsedEntityNames.MoveNext())
                {
                    expandedNames.Add(new StringValue(unparsedEntityNames.Current));
                }
                return SequenceExtent.makeSequenceExtent(expandedNames);
            }

        }

        public class ValidCharacter : SystemFunction
        {

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // The range test runs first, so the int cast and the checker only see values from
                // 1 to 0x10FFFE. For example, 0 or -5 give false without calling the checker, and
                // 65 gives the checker's verdict for that code point.
                long lval = ((IntegerValue)arguments[0].head()).longValue();

                return BooleanValue.get(lval > 0 && lval < 0x10ffff && context.getConfiguration().getValidCharacterChecker().test((int)lval));
            }
        }
    }
}
