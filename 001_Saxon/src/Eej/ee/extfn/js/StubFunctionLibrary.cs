/*
 * Holds placeholder extension functions whose signatures are read from a JSON file, so that calls
 * to them can be type-checked without an implementation. loadSignatures parses the file and fills
 * a dictionary keyed by function name and arity. isAvailable, bind and getFunctionItem consult
 * only that dictionary, so nothing resolves until signatures are loaded. Bound calls and function
 * items are backed by StubExtensionDefinition, whose StubFunctionCall throws whenever it is
 * actually invoked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.json;
using Saxon.Hej.ma.map;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using Array = System.Array;
using Object = System.Object;

namespace Saxon.Eej.ee.extfn.js {
    /// <summary>
    /// A function library containing stub implementations of an unknown set of extension functions,
    /// used for example for validation of stylesheets whose definitive execution location is unknown at
    /// compile time.
    /// </summary>
    public class StubFunctionLibrary : FunctionLibrary
    {
        private readonly Configuration config;
        /// <summary>
        /// Holds one entry per name and arity, so a single JSON entry that lists several arities
        /// adds several keys.
        /// </summary>
        private readonly IDictionary<SymbolicName.F, SpecificFunctionType> signatures =
                new Dictionary<SymbolicName.F, SpecificFunctionType>();

        /// <summary>
        /// These are the keys looked up in the signature JSON maps.
        /// </summary>
        private static readonly StringValue NAMESPACE = new StringValue("namespace");

        private static readonly StringValue SIGNATURES = new StringValue("signatures");
        private static readonly StringValue AS = new StringValue("as");
        private static readonly StringValue PARAM = new StringValue("param");
        private static readonly StringValue ARITY = new StringValue("arity");


        /// <summary>
        /// Create a stub extension function library
        /// </summary>
        /// <param name="config">the Saxon configuration</param>
        public StubFunctionLibrary(Configuration config) {
            this.config = config;
        }

        /// <summary>
        /// Load a map of function signatures. This contains function signatures suitable for validating
        /// a stylesheet where the signatures of the unknown functions used within that stylesheet are not
        /// known statically. This function loads a file containing these signatures.
        /// </summary>
        /// <param name="input">the input file, which must have content type application/json</param>
        /// <exception cref="XPathException">if any failure occurs</exception>
        public void loadSignatures(StreamSource input)  {
            var context = config.getConversionContext();
            TextReader reader = StandardUnparsedTextResolver.getReaderFromStreamSource(
            input, "utf-8", config, config.isTiming(), false);
            // The predicate accepts every code point, so no character is rejected while reading.
            // The options dictionary is empty, so the JSON parser's default options apply.
            Item contents = ParseJsonFn.parse(UnparsedTextFunction.codepoints(IntPredicateLambda.of(new IntPredicate(ch => true)), reader),
                    new Dictionary<string, GroundedValue>(), context);
            // The top level may be a single map or an array of maps, one per namespace. Any other
            // top-level shape, or an array member that is not a map, raises an XPathException
            // through badInput.
            if (contents is ArrayItem) {
                foreach (GroundedValue item in ((ArrayItem)contents).members()) {
                    if (item is MapItem) {
                        loadSignatureMap((MapItem) item);
                    } else {
                        badInput("Top level is an array but contents are not maps");
                    }
                }
            } else if (contents is MapItem) {
                loadSignatureMap((MapItem)contents);
            } else {
                badInput("Neither an array nor a map");
            }
        }

        /// <summary>
        /// The expected shape is {"namespace": uri, "signatures": {localName: {"as": type, "param":
        /// [types], "arity": [numbers]}}}. If signatures is absent or is not a map, nothing is
        /// registered for that namespace and no error is raised.
        /// </summary>
        private void loadSignatureMap(MapItem map)  {
            String uri = map.get(NAMESPACE).getStringValue();
            GroundedValue sigs = map.get(SIGNATURES);
            StaticContext env = new IndependentContext(config);
            if (sigs is MapItem) {
                foreach (KeyValuePair pair in ((MapItem)sigs).keyValuePairs()) {
                    // The prefix is empty, and each key is converted to a string and used as the
                    // local name.
                    StructuredQName qName = new StructuredQName("", uri, pair.key.ToString());
                    expect(pair.value is MapItem, "Value of " + qName + " must be a map");
                    MapItem signature = (MapItem) pair.value;
                    GroundedValue asItem = signature.get(AS);
                    expect(asItem is StringValue, "In " + qName + ", as must exist and be a string");
                    SequenceType type = parseSequenceType(asItem.getStringValue(), env);
                    IList<SequenceType> paramTypes = new List<SequenceType>();
                    GroundedValue paramItem = signature.get(PARAM);
                    expect(paramItem is ArrayItem, "In " + qName + ", param must exist and be an array");
                    foreach (GroundedValue param in ((ArrayItem)paramItem).members()) {
                        expect(param is StringValue, "In " + qName + ", param members must be strings");
                        SequenceType st = parseSequenceType(param.getStringValue(), env);
                        paramTypes.Add(st);
                    }
                    GroundedValue arity = signature.get(ARITY);
                    expect(arity is ArrayItem, "In " + qName + ", as must exist and be an array");
                    foreach (GroundedValue val in ((ArrayItem)arity).members()) {
                        expect(val is NumericValue, "In " + qName + ", arity must be a number");
                        // The cast truncates the double toward zero, so 2.9 becomes 2.
                        int nArity = (int) ((NumericValue)val).getDoubleValue();
                        expect(nArity >= 0, "In " + qName + " arity is less than zero");
                        SymbolicName.F fName = new SymbolicName.F(qName, nArity);
                        // Each arity takes the leading parameter types. With param
                        // ["xs:string","xs:integer"] and arity [1,2], name#1 gets (xs:string) and
                        // name#2 gets (xs:string, xs:integer), both with the type from as; an
                        // arity of 3 would fail here.
                        expect(nArity <= paramTypes.Count, "In " + qName + " arity exceeds number of params");
                        SequenceType[] paramArray = new SequenceType[nArity];
                        for (int j = 0; j < nArity; j++) {
                            paramArray[j] = paramTypes[j];
                        }
                        SpecificFunctionType sft = new SpecificFunctionType(paramArray, type);
                        signatures.Put(fName, sft);
                    }
                }
            }
        }

        /// <summary>
        /// Parses a type designator such as "xs:string*" against the supplied static context, which
        /// loadSignatureMap builds as an IndependentContext on the configuration.
        /// </summary>
        private static SequenceType parseSequenceType(String designator, StaticContext env) {
            /*@NotNull*/
            var parser = new XPathParser(env);
            return parser.parseSequenceType(designator, env);
        }

        /// <summary>
        /// Any failed check aborts loading with an XPathException, and entries registered before
        /// the failure stay in the dictionary.
        /// </summary>
        private static void expect(bool condition, String description) {
            if (!condition) {
                throw new XPathException("Invalid function signature file: " + description);
            }
        }

        private static void badInput(String message) {
            throw new XPathException("Invalid content in function signatures file", message);
        }

        /// <summary>
        /// Availability requires an exact match on both name and arity; the schema and language
        /// level are not consulted.
        /// </summary>
        public bool isAvailable(SymbolicName.F functionName, Schema schema, int languageLevel) {
            return signatures.ContainsKey(functionName);
        }

        /*@Nullable*/
        public Expression bind(SymbolicName.F functionName, Expression[] staticArgs,
                                IDictionary<StructuredQName, int> keywords, StaticContext env,
                                IList<String> reasons)  {
            // The call gets a fresh definition carrying the declared types and the supplied
            // arguments. Static type checking therefore sees the loaded signature, while
            // evaluation reaches StubFunctionCall.
            if (signatures.ContainsKey(functionName)) {
                SpecificFunctionType type = signatures.Get(functionName);
                ExtensionFunctionDefinition def = new StubExtensionDefinition(functionName.getComponentName(), type);
                ExtensionFunctionCall call = def.makeCallExpression();
                call.setDefinition(def);
                IntegratedFunctionCall functionCall = new IntegratedFunctionCall(def.getFunctionQName(), call);
                functionCall.setArguments(staticArgs);
                return functionCall;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Returns the same instance, so every copy shares one signatures dictionary and later
        /// loads are visible through all of them.
        /// </summary>
        public FunctionLibrary copy() {
            return this;
        }

        /// <summary>
        /// Builds a function item of the requested arity from the stub definition. Any exception
        /// raised while building it is rethrown as an XPathException that names the function.
        /// </summary>
        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) {
            if (signatures.ContainsKey(functionName)) {
                SpecificFunctionType type = signatures.Get(functionName);
                ExtensionFunctionDefinition def = new StubExtensionDefinition(functionName.getComponentName(), type);
                try {
                    return def.asFunction(functionName.getArity());
                } catch (Exception e) {
                    throw new XPathException(
                            "Failed to create call to extension function " + functionName.getComponentName().getDisplayName(),
                    e);
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Set the configuration
        /// </summary>
        /// <param name="config">the Saxon Configuration object</param>
        public virtual void setConfiguration(Configuration config) {
        }

        /// <summary>
        /// Adapts a loaded SpecificFunctionType to the extension function interface. The argument
        /// and result types come straight from it, and the result type does not depend on the
        /// supplied argument types.
        /// </summary>
        private class StubExtensionDefinition : ExtensionFunctionDefinition
        {

            private readonly StructuredQName functionName;
            private readonly SpecificFunctionType functionType;

            public StubExtensionDefinition(StructuredQName name, SpecificFunctionType type) {
                functionName = name;
                functionType = type;
            }

            /*@NotNull*/
            public override StructuredQName getFunctionQName() {
                return functionName;
            }


            public override SequenceType[] getArgumentTypes() {
                return functionType.getArgumentTypes();
            }


            /*@NotNull*/
            public override SequenceType getResultType(SequenceType[] suppliedArgumentTypes) {
                return functionType.getResultType();
            }

            /*@NotNull*/
            public override ExtensionFunctionCall makeCallExpression() {
                return new StubFunctionCall();
            }

        }

        /// <summary>
        /// Any evaluation of a stub function fails with an XPathException naming the function, so
        /// stubs serve only compile-time checking.
        /// </summary>
        private class StubFunctionCall : ExtensionFunctionCall
        {

            public override Sequence call(XPathContext context, Sequence[] arguments) {
                throw new XPathException("Function " + getDefinition().getFunctionQName().getEQName() +
                                         " has no implementation");
            }

        }

    }
}
