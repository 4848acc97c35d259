namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using System.IO;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.lib;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.query;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:load-xquery-module($module-uri, $options?): compile the library module of a namespace, found from the
    /// location hints (or, in 4.0, given as content), run its global variables with the external variable values and
    /// context item supplied, and return its public variables and functions in a map.
    /// </summary>
    public class LoadXqueryModule : SystemFunction
    {
        /// <summary>
        /// A single map(xs:QName, item()*).
        /// </summary>
        private static readonly SequenceType QNAME_MAP = SequenceType.one(new MapType(BuiltInAtomicType.QNAME, SequenceType.ANY_SEQUENCE));

        /// <summary>record(variables as map(xs:QName, item()*), functions as map(xs:QName, map(xs:integer, function(*))))</summary>
        public static readonly RecordType RESULT_TYPE = RecordType.nonExtensible(
            new RecordType.Field("variables", QNAME_MAP, false),
            new RecordType.Field("functions", SequenceType.one(new MapType(BuiltInAtomicType.QNAME,
                SequenceType.one(new MapType(BuiltInAtomicType.INTEGER, SequenceType.one(AnyFunctionType.getInstance()))))), false));

        /// <summary>The options: xquery-version, location-hints, context-item, variables, vendor-options, and in 4.0 content.</summary>
        public static OptionsParameter makeOptionsParameter(int version)
        {
            OptionsParameter op = new OptionsParameter(version);
            op.addAllowedOption("xquery-version", SequenceType.OPTIONAL_DECIMAL);
            op.addAllowedOption("location-hints", SequenceType.STRING_SEQUENCE, EmptySequence.getInstance());
            op.addAllowedOption("context-item", SequenceType.OPTIONAL_ITEM, EmptySequence.getInstance());
            op.addAllowedOption("variables", QNAME_MAP);
            op.addAllowedOption("vendor-options", QNAME_MAP);
            // The content option is only accepted from version 40.
            if (version >= 40)
            {
                op.addAllowedOption("content", SequenceType.OPTIONAL_STRING);
            }
            return op;
        }

        /// <summary>Supplies the text given in the content option as the module.</summary>
        private class ContentResolver : ModuleURIResolver
        {
            private readonly string content;

            public ContentResolver(string content)
            {
                this.content = content;
            }

            /// <summary>
            /// The module URI and location hints are ignored: every import through this resolver
            /// receives the same text, resolved against the supplied base URI.
            /// </summary>
            public StreamSource[] resolve(string moduleURI, string baseURI, string[] locations) => new[] { new StreamSource(new StringReader(content), baseURI) };
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string uri = arguments[0].head().getStringValue();
            // An empty URI fails with FOQM0001 before the options are processed.
            if (uri.Length == 0)
            {
                throw new XPathException("The module URI of load-xquery-module() is empty", "FOQM0001", context);
            }
            IDictionary<string, GroundedValue> options = getDetails().optionDetails.processSuppliedOptions(
                arguments.Length > 1 ? (MapItem)arguments[1].head() : null, context, 40);
            Configuration config = context.getConfiguration();
            StaticQueryContext sqc = config.newStaticQueryContext();
            // Relative location hints resolve against the static base URI of the calling
            // expression.
            sqc.setBaseURI(getStaticBaseUriString());
            if (options.TryGetValue("xquery-version", out GroundedValue version) && version.head() != null)
            {
                // The version is compared as a double. 4.0 selects 40, anything below it (1.0,
                // 3.1) selects 31, and anything above 4.0 is FOQM0006.
                double v = ((NumericValue)version.head()).getDoubleValue();
                if (v > 4.0)
                {
                    throw new XPathException("No XQuery processor is available for version " + v, "FOQM0006", context);
                }
                sqc.setLanguageVersion(v == 4.0 ? 40 : 31);
            }
            if (options.TryGetValue("content", out GroundedValue content) && content.head() != null)
            {
                // With content present, the resolver supplies the module text instead of looking
                // up locations.
                sqc.setModuleURIResolver(new ContentResolver(content.head().getStringValue()));
            }
            // The module is loaded by compiling a main module that imports it. Apostrophes are
            // doubled as XQuery string literals require, so a'b becomes 'a''b'.
            string query = "import module namespace m = '" + uri.Replace("'", "''") + "'";
            string separator = " at ";
            // The first hint follows " at " and later hints follow commas. With no hints there is
            // no at clause. The key is always present because its default is empty.
            foreach (Item hint in options["location-hints"].asIterable())
            {
                query += separator + "'" + hint.getStringValue().Replace("'", "''") + "'";
                separator = ", ";
            }
            XQueryExpression exp;
            try
            {
                // The "; ()" gives the main module an empty body, so only the imported module's
                // declarations matter.
                exp = sqc.compileQuery(query + "; ()");
            }
            catch (XPathException e)
            {
                string code = e.getErrorCodeQName()?.getLocalPart();
                // XQST0059 is reported as FOQM0002, and every other compile error as FOQM0003.
                throw new XPathException("Cannot load module " + uri + ": " + e.Message, code == "XQST0059" ? "FOQM0002" : "FOQM0003", context);
            }
            DynamicQueryContext dqc = new DynamicQueryContext(config);
            // context-item defaults to the empty sequence.
            dqc.setContextValue(options["context-item"]);
            // variables has no default, so it may be absent.
            if (options.TryGetValue("variables", out GroundedValue variables))
            {
                foreach (ma.map.KeyValuePair pair in ((MapItem)variables.head()).keyValuePairs())
                {
                    dqc.setParameter(((QNameValue)pair.key).getStructuredQName(), pair.value);
                }
            }
            // This one context is used to evaluate the variables and by every returned function,
            // so all of them see the supplied external values.
            XPathContextMajor moduleContext = exp.newController(dqc).newXPathContext();
            NamespaceUri ns = NamespaceUri.of(uri);
            MapItem variableMap = new ExtensibleMap(40);
            try
            {
                // Several library modules may share the namespace. Their public variables all go
                // into one map.
                foreach (QueryModule module in exp.getExecutable().getQueryLibraryModules(ns))
                {
                    foreach (GlobalVariable v in module.getModuleVariables())
                    {
                        if (!v.isPrivate())
                        {
                            // The value is materialized so the map holds a complete value.
                            variableMap = variableMap.put(new QNameValue(v.getVariableQName(), BuiltInAtomicType.QNAME), v.evaluateVariable(moduleContext).materialize());
                        }
                    }
                }
            }
            catch (XPathException e) when (e.getErrorCodeQName()?.getLocalPart() == "XPTY0004")
            {
                // Only type errors raised while evaluating a variable become FOQM0005. Other
                // errors propagate unchanged.
                throw new XPathException("A supplied variable value has the wrong type: " + e.Message, "FOQM0005", context);
            }
            Dictionary<StructuredQName, MapItem> functions = new Dictionary<StructuredQName, MapItem>();
            foreach (XQueryFunction f in exp.getMainModule().getGlobalFunctionLibrary().getFunctionsForNamespace(ns))
            {
                if (!f.isPrivate())
                {
                    UserFunction uf = f.getUserFunction();
                    // Functions are grouped by name and then keyed by arity, giving map(xs:QName,
                    // map(xs:integer, function(*))).
                    functions.TryGetValue(f.getFunctionName(), out MapItem byArity);
                    // The wrapper ignores its own context and always runs in moduleContext.
                    functions[f.getFunctionName()] = (byArity ?? new ExtensibleMap(40)).put(new Int64Value(uf.getArity()),
                        new CallableFunction((c, a) => uf.call(moduleContext, a), uf.getFunctionItemType()).withDescription(uf.getDescription()));
                }
            }
            MapItem functionMap = new ExtensibleMap(40);
            foreach (KeyValuePair<StructuredQName, MapItem> f in functions)
            {
                functionMap = functionMap.put(new QNameValue(f.Key, BuiltInAtomicType.QNAME), f.Value);
            }
            // The result has the shape of RESULT_TYPE.
            return new ExtensibleMap(40).put(new StringValue("variables"), variableMap).put(new StringValue("functions"), functionMap);
        }
    }
}
