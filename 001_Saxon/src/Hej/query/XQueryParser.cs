namespace Saxon.Hej.query
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The parser for XQuery 3.1 (and the 4.0 additions the XPath parser accepts): modules and their prologs,
    /// and the expressions XQuery adds to XPath (FLWOR, typeswitch, switch, try/catch, node constructors,
    /// string constructors, extension expressions). Direct constructors are read from the text itself, the
    /// tokenizer resuming after them; the expressions enclosed in them are parsed as usual.
    /// </summary>
    public class XQueryParser : XPathParser
    {
        /// <summary>A schema import: the target namespace, the location hints, and where it is in the text.</summary>
        public class Import
        {
            /// <summary>
            /// The offset lets errors about this import point at its place in the text.
            /// </summary>
            public NamespaceUri namespaceURI;
            public List<string> locationURIs = new List<string>();
            public int offset;
        }

        private const string OUTPUT_NAMESPACE = "http://www.w3.org/2010/xslt-xquery-serialization";
        private static readonly NamespaceUri GENERATED = NamespaceUri.SAXON_GENERATED_VARIABLE;

        /// <summary>
        /// One entry per setting that may appear only once. setOnce uses these keys, for example
        /// "boundary-space" or "decimal-format #default".
        /// </summary>
        private readonly HashSet<string> prologSettings = new HashSet<string>();
        /// <summary>
        /// Schema imports are queued here until the first second-part declaration, or until the
        /// prolog ends. They are then handed to the parser extension all together.
        /// </summary>
        private readonly List<Import> schemaImports = new List<Import>();
        /// <summary>
        /// The cursor into the raw input, for the direct constructors and string constructors that
        /// are read character by character. Nested reads move pos, so callers save and restore it
        /// where they need to.
        /// </summary>
        private string text;
        private int pos;

        public XQueryParser(StaticContext env) : base(env)
        {
        }

        /// <summary>
        /// The static context must be a QueryModule; the cast fails for anything else.
        /// </summary>
        private QueryModule module => (QueryModule)env;

        /// <summary>Compile the text of a main module; a static error is thrown as an XPathException with its code and location.</summary>
        public XQueryExpression makeXQueryExpression(string query, QueryModule mainModule, Configuration config)
        {
            try
            {
                prepare(mainModule);
                // CRLF and lone CR become LF before tokenizing, so every offset and literal refers
                // to the normalized text.
                startTokenizer(normalizeLineEndings(query), 0, Tokenizer.END_OF_INPUT);
                parseVersionDeclaration();
                // A module declaration here means a library module was supplied, so this is
                // rejected before any prolog is read.
                if (isKeywordPair("module", "namespace"))
                {
                    grumble("A library module cannot be compiled as a query");
                }
                parseProlog();
                // The offset is taken before the body is parsed, so the body is located at its
                // first token.
                int offset = t.currentTokenStartOffset;
                Expression body = parseExpression();
                if (t.currentToken != Token.EOF)
                {
                    grumble("Unexpected token " + currentTokenDisplay() + " beyond end of query");
                }
                setLocation(body, offset);
                // The body gets the main module's static context before the modules are fixed up
                // and before type checking.
                ExpressionTool.setDeepRetainedStaticContext(body, mainModule.makeRetainedStaticContext());
                Executable exec = mainModule.getExecutable();
                exec.fixupQueryModules(mainModule);
                // The check for updating subexpressions runs only after fixupQueryModules has
                // linked the modules.
                body.checkForUpdatingSubexpressions();
                ExpressionVisitor visitor = ExpressionVisitor.make(mainModule);
                GlobalContextRequirement gcr = exec.getGlobalContextRequirement();
                // The default value of the context item is compiled with an absent context item.
                // It supplies the focus, so it cannot rely on one.
                if (gcr?.getDefaultValue() != null)
                {
                    ContextItemStaticInfo none = new ContextItemStaticInfo(ErrorType.getInstance(), Optionality.ABSENT);
                    gcr.setDefaultValue(gcr.getDefaultValue().simplify().typeCheck(visitor, none).optimize(visitor, none));
                }
                // The body is type-checked against the declared context item type, which is
                // optional because the context item may be absent.
                ContextItemStaticInfo cit = config.makeContextItemStaticInfo(mainModule.getRequiredContextItemType(), Optionality.OPTIONAL);
                body = body.simplify().typeCheck(visitor, cit).optimize(visitor, cit);
                return config.makeXQueryExpression(body, mainModule, mainModule.getUserQueryContext().isStreaming());
            }
            catch (UncheckedXPathException e)
            {
                // The unchecked wrapper is removed, so callers see the XPathException that carries
                // the code and location.
                throw e.getXPathException();
            }
        }

        /// <summary>Parse the text of a library module into the given module, which is registered with the executable under its namespace.</summary>
        public void parseLibraryModule(string queryText, QueryModule env)
        {
            prepare(env);
            startTokenizer(normalizeLineEndings(queryText), 0, Tokenizer.END_OF_INPUT);
            parseVersionDeclaration();
            readKeyword("module");
            readKeyword("namespace");
            int offset = t.currentTokenStartOffset;
            string prefix = readNCName();
            readToken(Token.EQUALS);
            NamespaceUri uri = NamespaceUri.of(readURILiteral());
            readToken(Token.SEMICOLON);
            // An empty namespace is reported at the offset of the prefix, after the whole
            // declaration has been read.
            if (uri.isEmpty())
            {
                grumble("The namespace of a library module cannot be empty", "XQST0088", offset);
            }
            // The namespace is set and the module is registered before its prolog is parsed. A
            // cyclic import of this namespace from within the prolog then finds it registered, and
            // importModule returns without reading it again.
            env.setModuleNamespace(uri);
            declareNamespace(prefix, uri, offset);
            env.getExecutable().addQueryLibraryModule(env);
            parseProlog();
            if (t.currentToken != Token.EOF)
            {
                grumble("A library module cannot have a query body");
            }
        }

        /// <summary>
        /// CRLF must be replaced before lone CR. Done the other way round, "a\r\nb" would become
        /// "a\n\nb" instead of "a\nb".
        /// </summary>
        private static string normalizeLineEndings(string s) => s.Replace("\r\n", "\n").Replace('\r', '\n');

        /// <summary>
        /// This follows "declare default order empty", as set by parseSetter.
        /// </summary>
        protected override bool isEmptyLeastByDefault() => module.isEmptyLeast();

        // ---- version declaration and prolog ----

        /// <summary>xquery version "v" (encoding "e")? ; — version 4.0 turns on the 4.0 syntax and functions.</summary>
        private void parseVersionDeclaration()
        {
            // Without "xquery version" or "xquery encoding" there is no declaration, and nothing
            // is consumed.
            if (!isKeywordPair("xquery", "version") && !isKeywordPair("xquery", "encoding"))
            {
                return;
            }
            nextToken();
            if (tryKeyword("version"))
            {
                int offset = t.currentTokenStartOffset;
                string version = readStringLiteral();
                // "4.0" raises the level in the parser, the tokenizer and the module together.
                // "1.0", "3.0" and "3.1" leave the level unchanged. Any other version is XQST0031.
                if (version == "4.0")
                {
                    languageVersion = 40;
                    t.languageLevel = 40;
                    module.setLanguageVersion(40);
                }
                else if (version != "1.0" && version != "3.0" && version != "3.1")
                {
                    grumble("XQuery version " + version + " is not supported", "XQST0031", offset);
                }
            }
            if (tryKeyword("encoding"))
            {
                int offset = t.currentTokenStartOffset;
                string encoding = readStringLiteral();
                // A letter followed by letters, digits, '.', '_' or '-'. For example, "UTF-8"
                // passes and "8bit" fails. The name is only checked, never used.
                if (!Regex.IsMatch(encoding, "^[A-Za-z]([A-Za-z0-9._]|-)*$"))
                {
                    grumble("Invalid encoding name " + encoding, "XQST0087", offset);
                }
            }
            readToken(Token.SEMICOLON);
        }

        /// <summary>
        /// The prolog: namespace declarations, setters and imports, then variable, function, context item and option
        /// declarations, each followed by a semicolon.
        /// </summary>
        private void parseProlog()
        {
            // secondPart becomes true at the first variable, function, context, option or other
            // second-part declaration. Any namespace declaration, setter or import after that is
            // an error.
            bool secondPart = false;
            while (true)
            {
                int offset = t.currentTokenStartOffset;
                if (isKeywordPair("import", "module") || isKeywordPair("import", "schema"))
                {
                    checkFirstPart(secondPart, offset);
                    if (isKeywordPair("import", "module"))
                    {
                        parseModuleImport();
                    }
                    else
                    {
                        parseSchemaImport();
                    }
                }
                else if (isKeyword("declare") && (t.peekAhead() is Token.NameToken || t.peekAhead() == Token.PERCENT))
                {
                    // This is the text of the next token, so an annotation gives "%".
                    string what = t.peekAhead().ToString();
                    switch (what)
                    {
                        case "namespace": case "default": case "boundary-space": case "base-uri": case "construction": case "ordering": case "copy-namespaces": case "decimal-format":
                            checkFirstPart(secondPart, offset);
                            // This consumes "declare". parseSetter then consumes the setter
                            // keyword itself.
                            nextToken();
                            parseSetter(what, offset);
                            break;
                        case "%": case "variable": case "function": case "context": case "option": case "updating": case "revalidation": case "type":
                            secondPart = true;
                            // The queued schema imports are processed before the first second-part
                            // declaration, so their types are known in it.
                            processSchemaImports();
                            nextToken();
                            parseDeclaration(what, offset);
                            break;
                        // Any other word after "declare" ends the prolog, and "declare" is left to
                        // begin the body.
                        default:
                            processSchemaImports();
                            return;
                    }
                }
                else
                {
                    processSchemaImports();
                    return;
                }
                // Every prolog item ends with a semicolon.
                readToken(Token.SEMICOLON);
            }
        }

        private void checkFirstPart(bool secondPart, int offset)
        {
            if (secondPart)
            {
                grumble("Namespace declarations, setters and imports must come before variable, function and option declarations", "XPST0003", offset);
            }
        }

        /// <summary>Note a prolog setting; the error code is raised if it has been set before.</summary>
        private void setOnce(string setting, string errorCode, int offset)
        {
            // HashSet.Add returns false when the setting is already there, so a second occurrence
            // raises the setting's error code.
            if (!prologSettings.Add(setting))
            {
                grumble("Duplicate declaration of " + setting, errorCode, offset);
            }
        }

        /// <summary>Read one of two keywords: true for the first.</summary>
        private bool readChoice(string first, string second)
        {
            if (tryKeyword(first))
            {
                return true;
            }
            // If the token is neither keyword, readKeyword reports that the second one was
            // expected.
            readKeyword(second);
            return false;
        }

        /// <summary>A namespace declaration, default namespace declaration, or setter; the current token follows "declare".</summary>
        private void parseSetter(string what, int offset)
        {
            // This consumes the setter keyword. For "default", the next word decides which default
            // is set.
            nextToken();
            switch (what)
            {
                case "namespace":
                    {
                        int at = t.currentTokenStartOffset;
                        string prefix = readNCName();
                        readToken(Token.EQUALS);
                        declareNamespace(prefix, NamespaceUri.of(readURILiteral()), at);
                        return;
                    }
                case "boundary-space":
                    setOnce(what, "XQST0068", offset);
                    module.setPreserveBoundarySpace(readChoice("preserve", "strip"));
                    return;
                case "construction":
                    setOnce(what, "XQST0067", offset);
                    module.setConstructionMode(readChoice("preserve", "strip") ? Validation.PRESERVE : Validation.STRIP);
                    return;
                case "ordering":
                    setOnce(what, "XQST0065", offset);
                    // The ordering mode is read and checked for duplicates. No module setting
                    // changes.
                    readChoice("ordered", "unordered");
                    return;
                case "copy-namespaces":
                    setOnce(what, "XQST0055", offset);
                    module.setPreserveNamespaces(readChoice("preserve", "no-preserve"));
                    // copy-namespaces has two parts, a preserve mode and an inherit mode,
                    // separated by a comma.
                    readToken(Token.COMMA);
                    module.setInheritNamespaces(readChoice("inherit", "no-inherit"));
                    return;
                case "base-uri":
                    setOnce(what, "XQST0032", offset);
                    module.setBaseURI(resolveURI(readURILiteral(), offset));
                    return;
                case "decimal-format":
                    // An unprefixed decimal format name is in no namespace.
                    parseDecimalFormat(makeStructuredQName(readName(), NamespaceUri.NULL), offset);
                    return;
            }
            // All that is left are the forms of "declare default": element or function namespace,
            // collation, decimal-format, and order empty.
            bool element = tryKeyword("element");
            if (element || tryKeyword("function"))
            {
                readKeyword("namespace");
                // The element and function defaults have separate keys, so each may be declared
                // once.
                setOnce(element ? "default element namespace" : "default function namespace", "XQST0066", offset);
                NamespaceUri uri = NamespaceUri.of(readURILiteral());
                if (element)
                {
                    module.setDefaultElementNamespace(uri);
                }
                else
                {
                    module.setDefaultFunctionNamespace(uri);
                }
            }
            else if (tryKeyword("collation"))
            {
                setOnce("default collation", "XQST0038", offset);
                string collation = resolveURI(readURILiteral(), offset);
                // The collation must be known to the configuration when the query is compiled.
                if (module.getConfiguration().getCollation(collation) == null)
                {
                    grumble("Unknown collation " + collation, "XQST0038", offset);
                }
                module.setDefaultCollationName(collation);
            }
            else if (tryKeyword("decimal-format"))
            {
                parseDecimalFormat(null, offset);
            }
            else
            {
                readKeyword("order");
                readKeyword("empty");
                setOnce("default order", "XQST0069", offset);
                // readChoice returns true for "greatest", so "empty greatest" sets emptyLeast to
                // false and "empty least" sets it to true.
                module.setEmptyLeast(!readChoice("greatest", "least"));
            }
        }

        /// <summary>The properties of a decimal format declaration, of the default format for a null name.</summary>
        private void parseDecimalFormat(StructuredQName name, int offset)
        {
            // The key includes the EQName, so different named formats do not clash. The default
            // format uses "#default".
            setOnce("decimal-format " + (name?.getEQName() ?? "#default"), "XQST0111", offset);
            DecimalFormatManager dfm = module.getPackageData().getDecimalFormatManager();
            DecimalSymbols symbols = name == null ? dfm.getDefaultDecimalFormat() : dfm.obtainNamedDecimalFormat(name);
            HashSet<string> seen = new HashSet<string>();
            // Properties are read while the current token is a name. The semicolon ends the list.
            while (t.currentToken is Token.NameToken)
            {
                int at = t.currentTokenStartOffset;
                string property = readNCName();
                readToken(Token.EQUALS);
                string value = readStringLiteral();
                // seen.Add runs only for a known property name. An unknown name is therefore not
                // in seen and gives XPST0003, while a known name given twice gives XQST0114.
                if (Array.IndexOf(DecimalSymbols.propertyNames, property) < 0 || !seen.Add(property))
                {
                    grumble("Unknown or repeated decimal format property " + property, seen.Contains(property) ? "XQST0114" : "XPST0003", at);
                }
                try
                {
                    // Any XPathException from setSymbol is also reported as XQST0097.
                    if (!DecimalSymbols.isValidSymbol(property, value))
                    {
                        throw new XPathException("The " + property + " of a decimal format must be a single character");
                    }
                    symbols.setSymbol(property, value, 0);
                }
                catch (XPathException e)
                {
                    grumble(e.Message, "XQST0097", at);
                }
            }
            try
            {
                // Consistency is checked only once every property has been set, against the format
                // as a whole.
                symbols.checkConsistency(name?.getDisplayName() ?? "#default");
            }
            catch (XPathException e)
            {
                grumble(e.Message, "XQST0098", offset);
            }
        }

        /// <summary>A URI made absolute against the static base URI, if there is one.</summary>
        private string resolveURI(string uri, int offset)
        {
            string baseURI = module.getStaticBaseURI();
            try
            {
                // With no static base URI, the URI is returned as written, even if it is relative.
                // A malformed URI, or a base that cannot be parsed, ends up in the catch block.
                return baseURI == null ? uri : new Uri(new Uri(baseURI), uri).ToString();
            }
            catch (UriFormatException)
            {
                grumble("Invalid URI " + uri, "XQST0046", offset);
                return null;
            }
        }

        /// <summary>Bind a prefix in the prolog: xml and xmlns cannot be bound (XQST0070), nor a prefix twice (XQST0033).</summary>
        private void declareNamespace(string prefix, NamespaceUri uri, int offset)
        {
            // The xml prefix is rejected even when it is bound to its own namespace, and the XML
            // and xmlns namespaces cannot be bound to any prefix.
            if (prefix == "xml" || prefix == "xmlns" || uri.Equals(NamespaceUri.XML) || uri.ToString() == "http://www.w3.org/2000/xmlns/")
            {
                grumble("The prefix " + prefix + " cannot be bound to " + uri, "XQST0070", offset);
            }
            // declarePrologNamespace returns false when the prolog has already bound this prefix.
            if (!module.declarePrologNamespace(prefix, uri))
            {
                grumble("Duplicate declaration of namespace prefix " + prefix, "XQST0033", offset);
            }
        }

        /// <summary>import module (namespace p =)? "uri" (at "location", ...)?</summary>
        private void parseModuleImport()
        {
            int offset = t.currentTokenStartOffset;
            // These two calls skip "import" and "module".
            nextToken();
            nextToken();
            string prefix = null;
            if (tryKeyword("namespace"))
            {
                prefix = readNCName();
                readToken(Token.EQUALS);
            }
            NamespaceUri uri = NamespaceUri.of(readURILiteral());
            List<string> locations = readLocationHints();
            if (uri.isEmpty())
            {
                grumble("The namespace of an imported module cannot be empty", "XQST0088", offset);
            }
            if (prefix != null)
            {
                declareNamespace(prefix, uri, offset);
            }
            // Importing the same namespace twice in one module is XQST0047.
            if (!module.addImportedNamespace(uri))
            {
                grumble("The module namespace " + uri + " is imported twice", "XQST0047", offset);
            }
            try
            {
                importModule(uri, locations);
            }
            catch (XPathException e)
            {
                // The import's location is added only if the error has none, and "throw;" keeps
                // the original stack.
                e.maybeSetLocation(makeLocation(offset));
                throw;
            }
        }

        private List<string> readLocationHints()
        {
            // With no "at", the list is empty; otherwise it holds the comma-separated locations in
            // order.
            List<string> locations = new List<string>();
            if (tryKeyword("at"))
            {
                locations.Add(readURILiteral());
                while (t.currentToken == Token.COMMA)
                {
                    nextToken();
                    locations.Add(readURILiteral());
                }
            }
            return locations;
        }

        /// <summary>
        /// Make the library modules of a namespace available: a separately compiled library is linked; modules
        /// loaded already (perhaps still being read, when imports are cyclic) are reused; otherwise the module
        /// URI resolver finds the module texts, which are parsed (XQST0059 if none is found or one has another namespace).
        /// </summary>
        private void importModule(NamespaceUri uri, List<string> locations)
        {
            StaticQueryContext sqc = module.getUserQueryContext();
            // A separately compiled library takes precedence. It is linked, and no module text is
            // read.
            QueryLibrary compiled = sqc.getCompiledLibrary(uri);
            if (compiled != null)
            {
                compiled.link(module);
                return;
            }
            // Any module already registered for this namespace is reused. This includes one whose
            // prolog is still being parsed, which is what ends cyclic imports.
            if (module.getExecutable().getQueryLibraryModules(uri).Count > 0)
            {
                return;
            }
            Configuration config = module.getConfiguration();
            // A user resolver that returns null falls back to the standard resolver. An empty
            // array is not null, so it does not fall back and leads to XQST0059.
            StreamSource[] sources = sqc.getModuleURIResolver().resolve(uri.ToString(), module.getStaticBaseURI(), locations.ToArray())
                ?? Saxon.Hej.Version.platform.makeStandardModuleURIResolver(config).resolve(uri.ToString(), module.getStaticBaseURI(), locations.ToArray());
            if (sources.Length == 0)
            {
                throw new XPathException("Cannot locate a module for namespace " + uri, "XQST0059").asStaticError();
            }
            foreach (StreamSource source in sources)
            {
                QueryModule library = new QueryModule(config, module);
                // The base URI comes from the source's system id, or from the importer's static
                // base URI if the source has none.
                library.setBaseURI(source.getSystemId() ?? module.getStaticBaseURI());
                library.setLocationURI(source.getSystemId());
                // The new parser is made by the configuration with the importer's updating flag.
                // The code injector is passed on, so the library is instrumented in the same way.
                XQueryParser parser = (XQueryParser)config.newExpressionParser("XQ", module.isUpdating(), library);
                if (codeInjector != null)
                {
                    parser.setCodeInjector(codeInjector);
                }
                parser.parseLibraryModule(QueryReader.readSourceQuery(source, charChecker, config), library);
                // Each source is checked separately. A module that declares another namespace
                // fails the import even if the other sources match.
                if (!uri.Equals(library.getModuleNamespace()))
                {
                    throw new XPathException("The module " + source.getSystemId() + " has namespace " + library.getModuleNamespace()
                        + ", not the one imported, " + uri, "XQST0059").asStaticError();
                }
            }
        }

        /// <summary>import schema (namespace p = | default element namespace)? "uri" (at ...)? — processed by the parser extension.</summary>
        private void parseSchemaImport()
        {
            // The offset is taken at "import", before the two keywords are skipped.
            Import import = new Import { offset = t.currentTokenStartOffset };
            nextToken();
            nextToken();
            string prefix = null;
            if (tryKeyword("namespace"))
            {
                prefix = readNCName();
                readToken(Token.EQUALS);
            }
            else if (tryKeyword("default"))
            {
                readKeyword("element");
                readKeyword("namespace");
                // "" marks the default element namespace form. This is distinct from null, which
                // means no prefix was given.
                prefix = "";
            }
            import.namespaceURI = NamespaceUri.of(readURILiteral());
            import.locationURIs = readLocationHints();
            if (prefix == "")
            {
                module.setDefaultElementNamespace(import.namespaceURI);
            }
            else if (prefix != null)
            {
                declareNamespace(prefix, import.namespaceURI, import.offset);
            }
            // The import is only queued here. processSchemaImports hands it on later.
            schemaImports.Add(import);
        }

        private void processSchemaImports()
        {
            if (schemaImports.Count > 0)
            {
                parserExtension.processSchemaImports(module, schemaImports);
                // The queue is cleared, so each import is processed once even though this method
                // is called from several places.
                schemaImports.Clear();
            }
        }

        /// <summary>A declaration of the second part of the prolog; the current token follows "declare".</summary>
        private void parseDeclaration(string what, int offset)
        {
            switch (what)
            {
                case "context":
                    parseContextItemDeclaration(offset);
                    return;
                case "option":
                    parseOptionDeclaration();
                    return;
                case "updating":
                    // For "updating", "revalidation" and "type", the keyword is consumed and the
                    // parser extension reads the rest.
                    nextToken();
                    parserExtension.parseUpdatingFunctionDeclaration(this);
                    return;
                case "revalidation":
                    nextToken();
                    parserExtension.parseRevalidationDeclaration(this);
                    return;
                case "type":
                    nextToken();
                    parserExtension.parseItemTypeDeclaration(this);
                    return;
            }
            // What is left starts with annotations or with "variable" or "function". Anything but
            // "variable" is read as a function declaration, and readKeyword("function") reports
            // any other word.
            AnnotationList annotations = parseAnnotations();
            if (isKeyword("variable"))
            {
                parseVariableDeclaration(annotations, offset);
            }
            else
            {
                parseFunctionDeclaration(annotations);
            }
        }

        /// <summary>Annotations: %name, or %name(literal, ...); names in the XQuery namespace must be known ones (XQST0045).</summary>
        private AnnotationList parseAnnotations()
        {
            List<Annotation> list = new List<Annotation>();
            while (t.currentToken == Token.PERCENT)
            {
                int offset = t.currentTokenStartOffset;
                nextToken();
                // An unprefixed annotation name is in the XQuery namespace.
                StructuredQName name = makeStructuredQName(readName(), Annotation.XQUERY);
                NamespaceUri uri = name.getNamespaceUri();
                bool known = name.Equals(Annotation.PUBLIC) || name.Equals(Annotation.PRIVATE) || name.Equals(Annotation.UPDATING) || name.Equals(Annotation.SIMPLE);
                // In the XQuery namespace only public, private, updating and simple are allowed.
                // In any other reserved namespace, every name is rejected.
                if (uri.Equals(Annotation.XQUERY) ? !known : !uri.isEmpty() && XQueryFunctionLibrary.isReservedNamespace(uri))
                {
                    grumble("The annotation %" + name.getDisplayName() + " is in a reserved namespace", "XQST0045", offset);
                }
                // A second public or private annotation of either kind is XQST0106, and so is
                // %public given twice.
                if ((name.Equals(Annotation.PUBLIC) || name.Equals(Annotation.PRIVATE))
                    && list.Exists(a => a.getAnnotationQName().Equals(Annotation.PUBLIC) || a.getAnnotationQName().Equals(Annotation.PRIVATE)))
                {
                    grumble("A declaration can have only one of %public and %private", "XQST0106", offset);
                }
                Annotation annotation = new Annotation(name);
                if (t.currentToken == Token.LPAREN)
                {
                    do
                    {
                        nextToken();
                        Expression literal = parsePrimaryExpression();
                        // Each parameter must be a literal whose value is an atomic value.
                        if (!(literal is Literal lit) || !(lit.getGroundedValue() is AtomicValue value))
                        {
                            grumble("An annotation parameter must be a literal");
                            return null;
                        }
                        annotation.addAnnotationParameter(value);
                    } while (t.currentToken == Token.COMMA);
                    readToken(Token.RPAREN);
                }
                list.Add(annotation);
            }
            // When there are no annotations, the shared EMPTY list is returned.
            return list.Count == 0 ? AnnotationList.EMPTY : new AnnotationList(list);
        }

        /// <summary>variable $name (as Type)? (:= Expr | external (:= Expr)?): an external variable is a parameter of the query.</summary>
        private void parseVariableDeclaration(AnnotationList annotations, int offset)
        {
            // This consumes "variable".
            nextToken();
            readToken(Token.DOLLAR);
            // An unprefixed variable name is in no namespace, so a library module must prefix it
            // to satisfy the XQST0048 check.
            StructuredQName name = makeStructuredQName(readName(), NamespaceUri.NULL);
            if (!module.isMainModule() && !name.hasURI(module.getModuleNamespace()))
            {
                grumble("A variable declared in a library module must be in the module namespace", "XQST0048", offset);
            }
            SequenceType type = tryKeyword("as") ? parseSequenceType() : SequenceType.ANY_SEQUENCE;
            GlobalVariable variable;
            if (tryKeyword("external"))
            {
                GlobalParam param = new GlobalParam();
                // An external variable without ":=" is required. With ":=", the expression after
                // it is the default.
                param.setRequiredParam(t.currentToken != Token.COLON_EQUALS);
                variable = param;
            }
            else
            {
                variable = new GlobalVariable();
                if (t.currentToken != Token.COLON_EQUALS)
                {
                    grumble("expected \":=\" or \"external\" in a variable declaration");
                }
            }
            if (t.currentToken == Token.COLON_EQUALS)
            {
                nextToken();
                Expression value = parseExprSingle();
                // The value keeps the static context of the module that declared it.
                ExpressionTool.setDeepRetainedStaticContext(value, module.makeRetainedStaticContext());
                variable.setBody(value);
            }
            variable.setVariableQName(name);
            variable.setRequiredType(type);
            variable.setPackageData(module.getPackageData());
            Location loc = makeLocation(offset);
            variable.setSystemId(loc.getSystemId());
            variable.setLineNumber(loc.getLineNumber());
            variable.setColumnNumber(loc.getColumnNumber());
            // Only %private changes the visibility.
            if (annotations.includes(Annotation.PRIVATE))
            {
                variable.makeDeclaringComponent(Visibility.PRIVATE, module.getPackageData());
            }
            try
            {
                // Any XPathException from declareVariable is reported as XQST0049, whatever its
                // own code.
                module.declareVariable(variable);
            }
            catch (XPathException e)
            {
                grumble(e.Message, "XQST0049", offset);
            }
        }

        /// <summary>
        /// function name($param as Type, ...) (as Type)? ({ body } | external), the current token being "function".
        /// The function is declared before its body is parsed, so that the body may call it.
        /// </summary>
        public void parseFunctionDeclaration(AnnotationList annotations)
        {
            int offset = t.currentTokenStartOffset;
            readKeyword("function");
            string lexical = readName();
            // An unprefixed function name is in the default function namespace. If that namespace
            // is empty, the name gives XQST0060.
            StructuredQName name = makeStructuredQName(lexical, module.getDefaultFunctionNamespace());
            NamespaceUri uri = name.getNamespaceUri();
            if (uri.isEmpty())
            {
                grumble("The name of a declared function must be in a namespace: " + lexical, "XQST0060", offset);
            }
            if (XQueryFunctionLibrary.isReservedNamespace(uri))
            {
                grumble("A function cannot be declared in the reserved namespace " + uri, "XQST0045", offset);
            }
            if (!module.isMainModule() && !uri.Equals(module.getModuleNamespace()))
            {
                grumble("A function declared in a library module must be in the module namespace", "XQST0048", offset);
            }
            XQueryFunction function = new XQueryFunction();
            function.setFunctionName(name);
            function.setAnnotations(annotations);
            function.setStaticContext(module);
            function.setLocation(makeLocation(offset));
            readToken(Token.LPAREN);
            while (t.currentToken != Token.RPAREN)
            {
                int paramOffset = t.currentTokenStartOffset;
                readToken(Token.DOLLAR);
                UserFunctionParameter param = new UserFunctionParameter();
                param.setVariableQName(makeStructuredQName(readName(), NamespaceUri.NULL));
                // Parameter names are compared as expanded names, and a repeat is XQST0039.
                if (Array.Exists(function.getParameterDefinitions(), p => p.getVariableQName().Equals(param.getVariableQName())))
                {
                    grumble("Duplicate parameter name $" + param.getVariableName(), "XQST0039", paramOffset);
                }
                param.setRequiredType(tryKeyword("as") ? parseSequenceType() : SequenceType.ANY_SEQUENCE);
                // The slot is set before addArgument, so it equals the parameter's index: the
                // third parameter gets slot 2.
                param.setSlotNumber(function.getNumberOfParameters());
                function.addArgument(param);
                if (t.currentToken != Token.RPAREN)
                {
                    readToken(Token.COMMA);
                }
            }
            // This consumes ")".
            nextToken();
            if (tryKeyword("as"))
            {
                function.setResultType(parseSequenceType());
            }
            if (tryKeyword("external"))
            {
                // An external function has no body. The parser extension handles it, and it is not
                // declared here.
                parserExtension.handleExternalFunctionDeclaration(this, function);
                return;
            }
            try
            {
                // The function is declared before its body is parsed, so calls in the body,
                // including recursive ones, resolve. A duplicate is XQST0034.
                module.getGlobalFunctionLibrary().declareFunction(function);
            }
            catch (XPathException e)
            {
                grumble(e.Message, "XQST0034", offset);
            }
            UserFunctionParameter[] parameters = function.getParameterDefinitions();
            foreach (UserFunctionParameter p in parameters)
            {
                // Each parameter is in scope only while the body is parsed. One undeclare matches
                // each declare.
                declareRangeVariable(p);
            }
            Expression body = parseEnclosedExpression();
            foreach (UserFunctionParameter p in parameters)
            {
                undeclareRangeVariable();
            }
            setLocation(body, offset);
            ExpressionTool.setDeepRetainedStaticContext(body, module.makeRetainedStaticContext());
            function.setBody(body);
        }

        /// <summary>context item (as ItemType)? (:= Expr | external (:= Expr)?); the declaration in the main module applies.</summary>
        private void parseContextItemDeclaration(int offset)
        {
            nextToken();
            readKeyword("item");
            // A module may have only one context item declaration.
            setOnce("context item", "XQST0099", offset);
            GlobalContextRequirement requirement = new GlobalContextRequirement();
            if (tryKeyword("as"))
            {
                requirement.setRequiredItemType(parseItemType());
            }
            requirement.setExternal(tryKeyword("external"));
            // A declaration that is not external requires ":=". An external one may still give a
            // default.
            if (!requirement.isExternal() || t.currentToken == Token.COLON_EQUALS)
            {
                readToken(Token.COLON_EQUALS);
                Expression value = parseExprSingle();
                ExpressionTool.setDeepRetainedStaticContext(value, module.makeRetainedStaticContext());
                requirement.setDefaultValue(value);
            }
            // A library module's declaration is parsed and checked but not applied. Only the main
            // module's declaration is.
            if (module.isMainModule())
            {
                module.getExecutable().setGlobalContextRequirement(requirement);
                module.setRequiredContextItemType(requirement.getRequiredItemType());
            }
        }

        /// <summary>option name "value": output: options set serialization parameters (main module only, XQST0108); others are ignored.</summary>
        private void parseOptionDeclaration()
        {
            nextToken();
            int offset = t.currentTokenStartOffset;
            // An unprefixed option name is in the XQuery namespace, so it is never a serialization
            // option.
            StructuredQName name = makeStructuredQName(readName(), Annotation.XQUERY);
            string value = readStringLiteral();
            // Options outside the serialization namespace are read and ignored.
            if (name.getNamespaceUri().ToString() != OUTPUT_NAMESPACE)
            {
                return;
            }
            if (!module.isMainModule())
            {
                grumble("Serialization options can appear only in a main module", "XQST0108", offset);
            }
            string key = name.getLocalPart();
            // Each output option may be set once.
            setOnce("option output:" + key, "XQST0110", offset);
            try
            {
                // checkOutputProperty may return a normalized value. When it fails, its own error
                // code is used if it has one, and XQST0109 otherwise.
                value = module.getConfiguration().getSerializerFactory().checkOutputProperty(key, value);
            }
            catch (XPathException e)
            {
                grumble(e.Message, e.getErrorCodeQName()?.getLocalPart() ?? "XQST0109", offset);
            }
            module.getExecutable().getPrimarySerializationProperties().setProperty(key, value);
        }

        // ---- literals, names and references ----

        /// <summary>The value of a string literal, with its entity and character references expanded.</summary>
        private string readStringLiteral()
        {
            if (!(t.currentToken is Token.StringLiteral s))
            {
                grumble("expected a string literal, found " + currentTokenDisplay());
                return null;
            }
            // XQuery string literals may contain entity and character references, so they are
            // expanded here.
            string value = expandReferences(s.getValue(), t.currentTokenStartOffset);
            nextToken();
            return value;
        }

        private string readURILiteral() => Whitespace.trim(readStringLiteral());

        private string readNCName()
        {
            int offset = t.currentTokenStartOffset;
            string name = readName();
            if (!NameChecker.isValidNCName(name))
            {
                grumble("expected a name without a prefix, found " + name, "XPST0003", offset);
            }
            return name;
        }

        private string expandReferences(string s, int offset)
        {
            // Without an '&' there is nothing to expand, and the same string is returned.
            if (s.IndexOf('&') < 0)
            {
                return s;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // For an ordinary character, semi equals i and the character is copied. For '&',
                // semi is the index of the next ';'.
                int semi = s[i] == '&' ? s.IndexOf(';', i) : i;
                if (semi < 0)
                {
                    grumble("'&' must be written as '&amp;'", "XPST0003", offset);
                }
                // The reference name lies between '&' and ';'. For "a&lt;b" with i = 1, semi is 4,
                // the name is "lt", and the result is "a<b".
                sb.Append(semi == i ? s[i].ToString() : decodeReference(s.Substring(i + 1, semi - i - 1), offset));
                // The loop increment then moves past the ';'.
                i = semi;
            }
            return sb.ToString();
        }

        /// <summary>The text of a predefined entity reference or character reference (without its "&amp;" and ";").</summary>
        private string decodeReference(string name, int offset)
        {
            switch (name)
            {
                case "lt": return "<";
                case "gt": return ">";
                case "amp": return "&";
                case "quot": return "\"";
                case "apos": return "'";
            }
            // Only decimal and lowercase-x hexadecimal forms are accepted, so "#X41" fails.
            Match m = Regex.Match(name, "^#(x[0-9a-fA-F]+|[0-9]+)$");
            if (!m.Success)
            {
                grumble("Unknown entity reference &" + name + ";", "XPST0003", offset);
            }
            string digits = m.Groups[1].Value;
            // Over nine characters, the digits are taken as -1 and rejected, which avoids
            // overflow. The hex form counts its 'x', so up to eight hex digits are parsed.
            long c = digits.Length > 9 ? -1 : digits[0] == 'x' ? Convert.ToInt64(digits.Substring(1), 16) : long.Parse(digits);
            // Code points above 0x10FFFF fail. With no charChecker, only this range is checked.
            if (c < 0 || c > 0x10FFFF || (charChecker != null && !charChecker.test((int)c)))
            {
                grumble("Character reference &" + name + "; is not a valid XML character", "XQST0090", offset);
            }
            // Code points above 0xFFFF become a surrogate pair.
            return char.ConvertFromUtf32((int)c);
        }

        // ---- expressions ----

        public override Expression parseExprSingle()
        {
            // These keywords are not reserved. Each one starts an XQuery expression only when the
            // next token fits, such as "for $" or "try {". Otherwise the XPath parser reads it,
            // for example as a name in a path.
            if (t.currentToken is Token.NameToken n)
            {
                Token ahead = t.peekAhead();
                switch (n.getValue())
                {
                    case "for":
                        if (ahead == Token.DOLLAR || isKeywordPair("for", "tumbling") || isKeywordPair("for", "sliding"))
                        {
                            return parseFLWORExpression();
                        }
                        break;
                    case "let":
                        if (ahead == Token.DOLLAR)
                        {
                            return parseFLWORExpression();
                        }
                        break;
                    case "typeswitch":
                        if (ahead == Token.LPAREN)
                        {
                            return parseTypeswitchExpression();
                        }
                        break;
                    case "switch":
                        if (ahead == Token.LPAREN)
                        {
                            return parseSwitchExpression();
                        }
                        break;
                    case "try":
                        if (ahead == Token.LCURLY)
                        {
                            return parseTryCatchExpression();
                        }
                        break;
                    case "update":
                        // "update map" and "update array" need the 4.0 syntax, and the parser
                        // extension reads them.
                        if (isAllowXPath40Syntax() && (isKeywordPair("update", "map") || isKeywordPair("update", "array")))
                        {
                            return parserExtension.parseDeepUpdateExpression(this);
                        }
                        break;
                }
            }
            return base.parseExprSingle();
        }

        /// <summary>A let binding of a value to a variable that cannot be referred to by name, for expressions that use the value more than once.</summary>
        private static LetExpression makeHiddenVariable(string name, Expression value)
        {
            LetExpression let = new LetExpression();
            let.setVariableQName(new StructuredQName("", GENERATED, name));
            let.setRequiredType(SequenceType.ANY_SEQUENCE);
            let.setSequence(value);
            return let;
        }

        /// <summary>
        /// typeswitch (E) case ($v as)? T (| T)* return R ... default ($v)? return R: the operand is bound to a hidden
        /// variable, tested by instance of in each case, and bound to the case variable, if any, for its return expression.
        /// </summary>
        private Expression parseTypeswitchExpression()
        {
            int offset = t.currentTokenStartOffset;
            nextToken();
            readToken(Token.LPAREN);
            // The operand is evaluated once into a hidden variable, which every case tests.
            LetExpression operand = makeHiddenVariable("typeswitch", parseExpression());
            readToken(Token.RPAREN);
            List<Expression> conditions = new List<Expression>(), actions = new List<Expression>();
            // At least one case is required, because the loop reads "case" before testing for it.
            do
            {
                readKeyword("case");
                LetExpression caseVariable = readCaseVariable(true);
                // A case with several types joined by '|' tests each type in turn. Its variable
                // then has type item()*, because it cannot be given one of the types.
                List<SequenceType> types = new List<SequenceType> { parseSequenceType() };
                while (t.currentToken == Token.VBAR)
                {
                    nextToken();
                    types.Add(parseSequenceType());
                }
                Expression condition = null;
                foreach (SequenceType type in types)
                {
                    Expression test = new InstanceOfExpression(new LocalVariableReference(operand), type);
                    // "case xs:int | xs:string" gives "$v instance of xs:int or $v instance of
                    // xs:string".
                    condition = condition == null ? test : new OrExpression(condition, test);
                }
                readKeyword("return");
                conditions.Add(condition);
                actions.Add(parseCaseAction(caseVariable, operand, types.Count == 1 ? types[0] : SequenceType.ANY_SEQUENCE));
            } while (isKeyword("case"));
            readKeyword("default");
            LetExpression defaultVariable = readCaseVariable(false);
            readKeyword("return");
            // The default condition is always true and comes last, so Choose picks the first case
            // that matches, or the default.
            conditions.Add(Literal.makeLiteral(BooleanValue.TRUE));
            actions.Add(parseCaseAction(defaultVariable, operand, SequenceType.ANY_SEQUENCE));
            // Choose is the action of the let, so the hidden variable is in scope for every test
            // and branch.
            operand.setAction(new Choose(conditions.ToArray(), actions.ToArray()));
            setLocation(operand, offset);
            return makeTracer(operand, null);
        }

        /// <summary>"$name" (followed by "as" in a case clause), or null if there is none.</summary>
        private LetExpression readCaseVariable(bool withAs)
        {
            if (t.currentToken != Token.DOLLAR)
            {
                return null;
            }
            nextToken();
            LetExpression variable = new LetExpression();
            variable.setVariableQName(makeStructuredQName(readName(), NamespaceUri.NULL));
            // Only a case clause has "as" after its variable. A default clause has none.
            if (withAs)
            {
                readKeyword("as");
            }
            return variable;
        }

        /// <summary>The return expression of a case, with the case variable (if any) bound to the operand.</summary>
        private Expression parseCaseAction(LetExpression variable, LetExpression operand, SequenceType type)
        {
            if (variable == null)
            {
                return parseExprSingle();
            }
            variable.setRequiredType(type);
            variable.setSequence(new LocalVariableReference(operand));
            // The case variable is in scope only while its return expression is parsed. It reads
            // the hidden variable, so the operand is not evaluated again.
            declareRangeVariable(variable);
            variable.setAction(parseExprSingle());
            undeclareRangeVariable();
            return variable;
        }

        /// <summary>
        /// switch (E) (case C+ return R)+ default return R: the atomized operand is compared with each atomized case
        /// operand by deep-equal (so the empty sequence matches the empty sequence, and NaN matches NaN).
        /// </summary>
        private Expression parseSwitchExpression()
        {
            int offset = t.currentTokenStartOffset;
            nextToken();
            readToken(Token.LPAREN);
            // The operand is atomized and checked to hold at most one item before it is bound.
            LetExpression operand = makeHiddenVariable("switch", atomizeOptional(parseExpression()));
            readToken(Token.RPAREN);
            List<Expression> conditions = new List<Expression>(), actions = new List<Expression>();
            // At least one case clause is required before "default".
            if (!isKeyword("case"))
            {
                grumble("expected \"case\", found " + currentTokenDisplay());
            }
            while (isKeyword("case"))
            {
                Expression condition = null;
                // Several "case" operands before one "return" share that action, and their tests
                // are joined by or. For example, "case 1 case 2 return 'low'".
                while (tryKeyword("case"))
                {
                    // Each case operand is also atomized and limited to one item.
                    Expression test = systemCall("deep-equal", new LocalVariableReference(operand), atomizeOptional(parseExprSingle()));
                    condition = condition == null ? test : new OrExpression(condition, test);
                }
                readKeyword("return");
                conditions.Add(condition);
                actions.Add(parseExprSingle());
            }
            readKeyword("default");
            readKeyword("return");
            conditions.Add(Literal.makeLiteral(BooleanValue.TRUE));
            actions.Add(parseExprSingle());
            operand.setAction(new Choose(conditions.ToArray(), actions.ToArray()));
            setLocation(operand, offset);
            return makeTracer(operand, null);
        }

        /// <summary>The atomized value, which must be at most one atomic value (XPTY0004).</summary>
        private static Expression atomizeOptional(Expression exp) =>
            CardinalityChecker.makeCardinalityChecker(new Atomizer(exp, null), StaticProperty.ALLOWS_ZERO_OR_ONE,
                () => new RoleDiagnostic(RoleDiagnostic.TYPE_OP, "switch", 0));

        /// <summary>
        /// try { E } (catch NameTest (| NameTest)* { E })+: within a catch clause the variables $err:code,
        /// $err:description, $err:value, $err:module, $err:line-number, $err:column-number and $err:additional
        /// describe the error caught.
        /// </summary>
        private Expression parseTryCatchExpression()
        {
            int offset = t.currentTokenStartOffset;
            nextToken();
            TryCatch tryCatch = new TryCatch(parseEnclosedExpression());
            if (!isKeyword("catch"))
            {
                grumble("expected \"catch\", found " + currentTokenDisplay());
            }
            while (tryKeyword("catch"))
            {
                // Several name tests joined by '|' become one UnionQNameTest. A single test is
                // used as it is.
                List<QNameTest> tests = new List<QNameTest> { parseErrorNameTest() };
                while (t.currentToken == Token.VBAR)
                {
                    nextToken();
                    tests.Add(parseErrorNameTest());
                }
                List<LetExpression> errorVariables = new List<LetExpression>();
                foreach (StructuredQName name in StandardNames.errorVariables)
                {
                    // Every error variable except the one named "map" is bound for each catch
                    // clause.
                    if (name.getLocalPart() != "map")
                    {
                        LetExpression v = new LetExpression();
                        v.setVariableQName(name);
                        v.setRequiredType(SequenceType.ANY_SEQUENCE);
                        v.setSequence(new DynamicErrorInfo(name.getLocalPart()));
                        // The variables are declared before the handler is parsed, so references
                        // to $err:code and the rest resolve.
                        declareRangeVariable(v);
                        errorVariables.Add(v);
                    }
                }
                Expression handler = parseEnclosedExpression();
                // The variables are undeclared in reverse order, matching the declaration stack,
                // and the lets are nested so the first one declared is outermost. For example: let
                // $err:code return let $err:description ... return handler.
                for (int i = errorVariables.Count - 1; i >= 0; i--)
                {
                    undeclareRangeVariable();
                    errorVariables[i].setAction(handler);
                    handler = errorVariables[i];
                }
                tryCatch.addCatchExpression(tests.Count == 1 ? tests[0] : new UnionQNameTest(tests), handler);
            }
            setLocation(tryCatch, offset);
            return makeTracer(tryCatch, null);
        }

        /// <summary>A name test of a catch clause: *, *:local, prefix:*, Q{uri}*, or a name.</summary>
        private QNameTest parseErrorNameTest()
        {
            // When '*' comes as its own token, it either stands alone as the any-name test or is
            // followed by ':' and a local name.
            if (t.currentToken == Token.STAR)
            {
                nextToken();
                if (t.currentToken != Token.COLON)
                {
                    return AnyQNameTest.getInstance();
                }
                nextToken();
                return new LocalQNameTest(readNCName());
            }
            if (t.currentToken is Token.Wildcard w)
            {
                int offset = t.currentTokenStartOffset;
                nextToken();
                string s = w.getValue();
                if (s.StartsWith("*:"))
                {
                    return new LocalQNameTest(s.Substring(2));
                }
                // "Q{u}*" has length 5, and Substring(2, 1) gives "u". For "p:*", the last two
                // characters are removed to get the prefix.
                NamespaceUri uri = s.StartsWith("Q{") ? NamespaceUri.of(s.Substring(2, s.Length - 4)) : module.getURIForPrefix(s.Substring(0, s.Length - 2), false);
                if (uri == null)
                {
                    grumble("Namespace prefix " + s.Substring(0, s.Length - 2) + " has not been declared", "XPST0081", offset);
                }
                return new NamespaceQNameTest(uri);
            }
            // A plain name without a prefix takes the default element namespace.
            return new SpecificQNameTest(makeStructuredQName(readName(), module.getDefaultElementNamespace()), module.getConfiguration().getNamePool());
        }

        protected override Expression parsePrimaryExpression()
        {
            Token tok = t.currentToken;
            if (tok == Token.LT)
            {
                return parseDirectConstructor();
            }
            if (tok == Token.STRING_CONSTRUCTOR_INITIAL)
            {
                return parseStringConstructor();
            }
            if (tok == Token.LPAREN && t.getInput().Length > t.currentTokenStartOffset + 1 && t.getInput()[t.currentTokenStartOffset + 1] == '#')
            {
                return parseExtensionExpression();
            }
            // Only literals that contain '&' are handled here. Other literals go to the base
            // parser unchanged.
            if (tok is Token.StringLiteral s && s.getValue().IndexOf('&') >= 0)
            {
                int offset = t.currentTokenStartOffset;
                Expression literal = new StringLiteral(expandReferences(s.getValue(), offset));
                nextToken();
                setLocation(literal, offset);
                return literal;
            }
            return base.parsePrimaryExpression();
        }

        protected override Expression parseBasicStep(bool firstInPattern)
        {
            if (t.currentToken is Token.NameToken n)
            {
                // A computed constructor is tried in step position first. A null result means the
                // keyword is a plain name step.
                Expression constructor = parseComputedConstructor(n.getValue());
                if (constructor != null)
                {
                    return constructor;
                }
            }
            return base.parseBasicStep(firstInPattern);
        }

        private static bool isName(Token tok)
        {
            string s = tok.ToString();
            // Tokens of the base Token class whose text is a word of two or more characters
            // starting with a letter also count. A constructor name may therefore be a word the
            // tokenizer gives its own token.
            return tok is Token.NameToken || (tok.GetType() == typeof(Token) && s.Length > 1 && char.IsLetter(s[0]));
        }

        /// <summary>
        /// A computed constructor (element, attribute, document, text, comment, processing-instruction, namespace),
        /// an ordered/unordered expression, or a validate expression; null if the keyword does not start one here.
        /// </summary>
        private Expression parseComputedConstructor(string keyword)
        {
            int offset = t.currentTokenStartOffset;
            Token ahead = t.peekAhead();
            bool braced = ahead == Token.LCURLY;
            // "element foo {" is the named form, and "element {" is the braced form. Anything
            // else, such as "element(" as a kind test, is not a constructor and gives null.
            bool named = !braced && isName(ahead) && t.peekAhead(2) == Token.LCURLY;
            Expression result;
            switch (keyword)
            {
                case "ordered":
                case "unordered":
                    if (!braced)
                    {
                        return null;
                    }
                    nextToken();
                    // ordered { E } and unordered { E } are just E.
                    return parseEnclosedExpression();
                case "document":
                case "text":
                case "comment":
                    if (!braced)
                    {
                        return null;
                    }
                    nextToken();
                    Expression content = parseEnclosedExpression();
                    if (keyword == "document")
                    {
                        DocumentInstr doc = new DocumentInstr(false, content);
                        doc.setValidationAction(module.getConstructionMode(), null);
                        result = doc;
                    }
                    else
                    {
                        // Only the text constructor passes true for noNodeIfEmpty. The comment
                        // constructor passes false.
                        result = keyword == "text" ? new ValueOf(stringify(content, true, env), false, true) : (Expression)new Comment(stringify(content, false, env));
                    }
                    break;
                case "element":
                case "attribute":
                case "processing-instruction":
                case "namespace":
                    if (!braced && !named)
                    {
                        return null;
                    }
                    nextToken();
                    string name = named ? readName() : null;
                    // In the braced form, the first enclosed expression is the name and the second
                    // is the content.
                    Expression nameExp = named ? null : parseEnclosedExpression();
                    Expression body = parseEnclosedExpression();
                    result = makeComputedNode(keyword, name, nameExp, body, offset);
                    (result as AttributeCreator)?.setOptions(@event.ReceiverOption.REJECT_DUPLICATES);
                    break;
                case "validate":
                    // The forms accepted are "validate {", "validate lax", "validate strict" and
                    // "validate type".
                    if (!braced && !(ahead is Token.NameToken v && (v.getValue() == "lax" || v.getValue() == "strict" || v.getValue() == "type")))
                    {
                        return null;
                    }
                    if (module.getPackageData().isSchemaAware())
                    {
                        nextToken();
                        // Bare braces mean strict validation.
                        string mode = braced ? "strict" : readName();
                        string typeName = mode == "type" ? readName() : null;
                        SchemaType type = typeName == null ? null : schemaType(makeStructuredQName(typeName, module.getDefaultElementNamespace()));
                        if (typeName != null && type == null)
                        {
                            grumble("Unknown type " + typeName, "XQST0104", offset);
                        }
                        result = new CopyOf(parseEnclosedExpression(), true, Validation.getCode(mode), type, false);
                        break;
                    }
                    // The license check only supplies a more specific message. XQST0075 is raised
                    // in either case.
                    string reason = "Schema validation is not available in this configuration";
                    try
                    {
                        module.getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.SCHEMA_VALIDATION, "validate expression", module.getPackageData().getLocalLicenseId());
                    }
                    catch (LicenseException e)
                    {
                        reason = e.Message;
                    }
                    grumble(reason, "XQST0075", offset);
                    return null;
                default:
                    return null;
            }
            setLocation(result, offset);
            return makeTracer(result, null);
        }

        /// <summary>A computed element, attribute, processing-instruction or namespace constructor, with a fixed name or a name expression.</summary>
        private Expression makeComputedNode(string kind, string name, Expression nameExp, Expression content, int offset)
        {
            switch (kind)
            {
                case "element":
                    // A name computed at run time needs ComputedElement. A fixed name is resolved
                    // now, against the default element namespace, with no namespace bindings of
                    // its own.
                    ElementCreator element = name == null
                        ? new ComputedElement(nameExp, null, module.isInheritNamespaces(), copied(content))
                        : new FixedElement(new FingerprintedQName(makeStructuredQName(name, module.getDefaultElementNamespace())), NamespaceMap.emptyMap(), module.isInheritNamespaces(), copied(content));
                    element.setValidationAction(module.getConstructionMode(), null);
                    return element;
                case "attribute":
                    if (name == null)
                    {
                        return new ComputedAttribute(nameExp, null, stringify(content, false, env));
                    }
                    StructuredQName qName = makeStructuredQName(name, NamespaceUri.NULL);
                    // && binds tighter than ||, so the name is rejected if it is an unprefixed
                    // "xmlns" or if it is in the xmlns namespace.
                    if (qName.getLocalPart() == "xmlns" && qName.getPrefix().Length == 0 || qName.hasURI(NamespaceUri.of("http://www.w3.org/2000/xmlns/")))
                    {
                        grumble("An attribute cannot be named " + name, "XQDY0044", offset);
                    }
                    return new FixedAttribute(new FingerprintedQName(qName), stringify(content, false, env));
                case "processing-instruction":
                    // A fixed name becomes a string literal, so both forms use the same
                    // constructor.
                    return new ProcessingInstruction(nameExp ?? new StringLiteral(name), stringify(content, false, env));
                default:
                    return new NamespaceConstructor(nameExp ?? new StringLiteral(name), stringify(content, false, env));
            }
        }

        /// <summary>The value of an enclosed expression in element content, copied with only the namespaces its nodes use under copy-namespaces no-preserve.</summary>
        private Expression copied(Expression content) =>
            module.isPreserveNamespaces() ? content : new CopyOf(content, false, module.getConstructionMode(), null, true);

        /// <summary>
        /// The string value of node content: the items of the atomized value, converted to strings, joined with single
        /// spaces. A caller asking for no node from an empty value (noNodeIfEmpty) treats the zero-length string so.
        /// </summary>
        public static Expression stringify(Expression exp, bool noNodeIfEmpty, StaticContext env)
        {
            // A string literal is already a single string and needs no joining.
            if (exp is StringLiteral)
            {
                return exp;
            }
            return functions.SystemFunction.makeCall("string-join", env.makeRetainedStaticContext(), exp, new StringLiteral(" "));
        }

        /// <summary>(# pragma #)+ { Expr }: no pragma is recognized, so the expression is evaluated as it is (XQST0079 if it is empty).</summary>
        private Expression parseExtensionExpression()
        {
            string input = t.getInput();
            int p = t.currentTokenStartOffset;
            while (string.CompareOrdinal(input, p, "(#", 0, 2) == 0)
            {
                int end = input.IndexOf("#)", p + 2, StringComparison.Ordinal);
                if (end < 0)
                {
                    grumble("Unclosed pragma", "XPST0003", p);
                }
                p = end + 2;
                while (p < input.Length && Whitespace.isWhite(input[p]))
                {
                    p++;
                }
            }
            resume(p, false);
            if (t.currentToken != Token.LCURLY || t.peekAhead() == Token.RCURLY)
            {
                grumble("An extension expression whose pragmas are not recognized must have a non-empty body", "XQST0079");
            }
            return parseEnclosedExpression();
        }

        // ---- direct constructors and string constructors, read from the text ----

        /// <summary>Continue tokenizing at an offset: after an operand, or at the start of an expression.</summary>
        private void resume(int offset, bool afterOperand)
        {
            try
            {
                t.resumeAt(offset, afterOperand);
            }
            catch (XPathException e)
            {
                // Tokenizer errors are reported through grumble, like every other static error
                // here.
                grumble(e.Message);
            }
        }

        /// <summary>
        /// Past the end of the text this gives '\0', so lookahead never throws, and '\0' matches
        /// nothing the callers look for.
        /// </summary>
        private char ch(int i) => i < text.Length ? text[i] : '\0';

        /// <summary>
        /// Near the end of the text, a remainder shorter than s compares unequal.
        /// </summary>
        private bool at(string s) => string.CompareOrdinal(text, pos, s, 0, s.Length) == 0;

        private bool skipSpace()
        {
            int start = pos;
            while (pos < text.Length && Whitespace.isWhite(text[pos]))
            {
                pos++;
            }
            // The result tells whether any whitespace was skipped, which the start tag needs
            // before each attribute.
            return pos > start;
        }

        private void expect(char c)
        {
            if (ch(pos) != c)
            {
                grumble("expected '" + c + "' in direct constructor", "XPST0003", pos);
            }
            pos++;
        }

        /// <summary>A lexical QName read from the text.</summary>
        private string readRawName()
        {
            int start = pos;
            while (pos < text.Length && (NameChecker.isNCNameChar(text[pos]) || text[pos] == ':'))
            {
                pos++;
            }
            string name = text.Substring(start, pos - start);
            string[] parts = name.Split(':');
            // At most one colon is allowed, and both parts must be valid NCNames. "a:b" passes,
            // but "a:b:c", ":a" and an empty name fail.
            if (parts.Length > 2 || !Array.TrueForAll(parts, NameChecker.isValidNCName))
            {
                grumble("expected a name, found '" + name + "'", "XPST0003", start);
            }
            return name;
        }

        /// <summary>A reference (the current character being "&amp;"), expanded.</summary>
        private string readReference()
        {
            int semi = text.IndexOf(';', pos);
            if (semi < 0)
            {
                grumble("'&' must be written as '&amp;'", "XPST0003", pos);
            }
            // The text between '&' and ';' is decoded, and pos moves past the ';'.
            string value = decodeReference(text.Substring(pos + 1, semi - pos - 1), pos);
            pos = semi + 1;
            return value;
        }

        /// <summary>An enclosed expression in a constructor (the text being just after its "{"); the text continues after its "}".</summary>
        private Expression parseEnclosedText()
        {
            // The tokenizer restarts just after "{".
            resume(pos, false);
            // "{}" gives the empty sequence.
            Expression exp = t.currentToken == Token.RCURLY ? Literal.makeEmptySequence() : parseExpression();
            if (t.currentToken != Token.RCURLY)
            {
                grumble("expected \"}\" after an enclosed expression, found " + currentTokenDisplay());
            }
            // Character reading continues right after the closing "}". The tokenizer stays there
            // until the next resume.
            pos = t.currentTokenStartOffset + 1;
            return exp;
        }

        /// <summary>A direct element, comment or processing instruction constructor, starting at the current "&lt;".</summary>
        private Expression parseDirectConstructor()
        {
            text = t.getInput();
            pos = t.currentTokenStartOffset;
            Expression exp = parseDirectNode();
            // The tokenizer resumes as if after an operand, so a '<' that follows is read as an
            // operator.
            resume(pos, true);
            return makeTracer(exp, null);
        }

        private Expression parseDirectNode()
        {
            int start = pos;
            Expression exp;
            if (at("<!--"))
            {
                int end = text.IndexOf("-->", pos + 4, StringComparison.Ordinal);
                if (end < 0)
                {
                    grumble("Unclosed comment constructor", "XPST0003", start);
                }
                string content = text.Substring(pos + 4, end - pos - 4);
                // A comment such as "<!--a--->" has the content "a-" and is rejected.
                if (content.Contains("--") || content.EndsWith("-"))
                {
                    grumble("A comment cannot contain '--' or end with '-'", "XPST0003", start);
                }
                // Comment content is literal. Braces in it are not enclosed expressions.
                pos = end + 3;
                exp = new Comment(new StringLiteral(content));
            }
            else if (at("<?"))
            {
                pos += 2;
                string target = readRawName();
                // The target cannot contain a colon or be "xml" in any letter case.
                if (target.Contains(":") || target.ToLowerInvariant() == "xml")
                {
                    grumble("Invalid processing instruction name " + target, "XPST0003", start);
                }
                int end = text.IndexOf("?>", pos, StringComparison.Ordinal);
                // Content must be separated from the target by whitespace unless it is empty.
                // "<?pi?>" passes.
                if (end < 0 || (end > pos && !Whitespace.isWhite(ch(pos))))
                {
                    grumble("Invalid processing instruction constructor", "XPST0003", start);
                }
                // Leading whitespace is dropped and trailing whitespace is kept.
                string content = text.Substring(pos, end - pos).TrimStart(' ', '\t', '\n', '\r');
                pos = end + 2;
                exp = new ProcessingInstruction(new StringLiteral(target), new StringLiteral(content));
            }
            else
            {
                exp = parseDirectElement();
            }
            setLocation(exp, start);
            return exp;
        }

        /// <summary>
        /// A direct element constructor. Its namespace declaration attributes are in scope for its name, its other
        /// attributes and its content; attribute values and content may hold enclosed expressions.
        /// </summary>
        private Expression parseDirectElement()
        {
            int start = pos++;
            string elementName = readRawName();
            // Attributes are recorded as offsets first. Their names and values are resolved only
            // after the namespace declarations among them are in scope.
            List<(string name, int start, int end, int offset)> attributes = new List<(string, int, int, int)>();
            bool empty;
            while (true)
            {
                bool space = skipSpace();
                if (at("/>") || ch(pos) == '>')
                {
                    empty = ch(pos) == '/';
                    pos += empty ? 2 : 1;
                    break;
                }
                int offset = pos;
                if (!space)
                {
                    grumble("expected whitespace or the end of the start tag", "XPST0003", offset);
                }
                string name = readRawName();
                skipSpace();
                expect('=');
                skipSpace();
                char quote = ch(pos);
                if (quote != '"' && quote != '\'')
                {
                    grumble("expected a quoted attribute value", "XPST0003", pos);
                }
                int valueStart = ++pos;
                // A doubled quote stands for the quote character and does not close the value.
                // "{{" is skipped as a pair, and an enclosed expression is skipped whole, so
                // quotes inside it do not end the value.
                while (ch(pos) != quote || ch(pos + 1) == quote)
                {
                    // Reaching the end of the text, or a raw '<', makes the value invalid.
                    if (pos >= text.Length || ch(pos) == '<')
                    {
                        grumble("Invalid attribute value", "XPST0003", offset);
                    }
                    pos = ch(pos) == '{' && ch(pos + 1) != '{' ? skipEnclosed(pos) : pos + (ch(pos) == quote || ch(pos) == '{' ? 2 : 1);
                }
                attributes.Add((name, valueStart, pos, offset));
                pos++;
            }
            int afterStartTag = pos;
            NamespaceMap outer = module.getLocalNamespaces();
            NamespaceMap local = outer;
            NamespaceMap declared = NamespaceMap.emptyMap();
            HashSet<string> declaredPrefixes = new HashSet<string>();
            foreach (var att in attributes)
            {
                if (att.name != "xmlns" && !att.name.StartsWith("xmlns:"))
                {
                    continue;
                }
                string prefix = att.name == "xmlns" ? "" : att.name.Substring(6);
                // The value of a namespace declaration must be a literal, so it can be bound
                // before anything else is parsed.
                string value = literalAttributeValue(att.start, att.end, att.offset);
                NamespaceUri uri = NamespaceUri.of(Whitespace.trim(value));
                // The comparison with != requires the xml prefix and the XML namespace to appear
                // together or not at all, so only xmlns:xml bound to its own namespace passes.
                if (prefix == "xmlns" || (prefix == "xml") != uri.Equals(NamespaceUri.XML) || value == "http://www.w3.org/2000/xmlns/")
                {
                    grumble("Invalid namespace declaration " + att.name + "=\"" + value + "\"", "XQST0070", att.offset);
                }
                if (!declaredPrefixes.Add(prefix))
                {
                    grumble("Duplicate namespace declaration " + att.name, "XQST0071", att.offset);
                }
                if (prefix.Length > 0 && uri.isEmpty())
                {
                    grumble("A namespace prefix cannot be undeclared", "XQST0085", att.offset);
                }
                // local also records undeclaring the default namespace with xmlns="". declared
                // keeps only real bindings, which are the ones put on the element.
                local = local.put(prefix, uri);
                declared = uri.isEmpty() ? declared : declared.put(prefix, uri);
            }
            // The new bindings apply to the names, attribute values and content of this element.
            // The finally block restores the outer bindings, even after an error.
            module.setLocalNamespaces(local);
            try
            {
                List<Expression> content = new List<Expression>();
                NodeName name = new FingerprintedQName(resolveName(elementName, module.getDefaultElementNamespace(), start + 1));
                HashSet<StructuredQName> attributeNames = new HashSet<StructuredQName>();
                foreach (var att in attributes)
                {
                    if (att.name == "xmlns" || att.name.StartsWith("xmlns:"))
                    {
                        continue;
                    }
                    StructuredQName attName = resolveName(att.name, NamespaceUri.NULL, att.offset);
                    // Duplicates are found by expanded name, so p:a and q:a clash when p and q are
                    // bound to the same URI.
                    if (!attributeNames.Add(attName))
                    {
                        grumble("Duplicate attribute " + att.name, "XQST0040", att.offset);
                    }
                    Expression attribute = new FixedAttribute(new FingerprintedQName(attName), attributeValue(att.start, att.end));
                    setLocation(attribute, att.offset);
                    content.Add(attribute);
                }
                // attributeValue moved pos, so it is set back to the end of the start tag.
                pos = afterStartTag;
                if (!empty)
                {
                    parseElementContent(content, start);
                    // This moves pos past "</".
                    pos += 2;
                    int offset = pos;
                    string endName = readRawName();
                    skipSpace();
                    expect('>');
                    // The end tag must match the start tag's lexical name, prefix included.
                    // <p:a></q:a> fails even if p and q share a URI.
                    if (endName != elementName)
                    {
                        grumble("The end tag </" + endName + "> does not match the start tag <" + elementName + ">", "XQST0118", offset);
                    }
                }
                FixedElement element = new FixedElement(name, declared, module.isInheritNamespaces(), Block.makeBlock(content));
                element.setValidationAction(module.getConstructionMode(), null);
                // Only an element that declares namespaces gives its subtree a new retained static
                // context that holds them.
                if (local != outer)
                {
                    ExpressionTool.setDeepRetainedStaticContext(element, module.makeRetainedStaticContext());
                }
                return element;
            }
            finally
            {
                module.setLocalNamespaces(outer);
            }
        }

        /// <summary>The offset after the enclosed expression starting at p (at its "{"), skipping nested braces, string literals and comments.</summary>
        private int skipEnclosed(int p)
        {
            // depth counts braces, and the offset after the matching "}" is returned. String
            // literals run to the next quote of the same kind, and comments run to the first ":)".
            // Reaching the end returns the text length, which callers treat as an unclosed value.
            int depth = 0;
            while (p < text.Length)
            {
                char c = text[p];
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}' && --depth == 0)
                {
                    return p + 1;
                }
                else if (c == '"' || c == '\'')
                {
                    int close = text.IndexOf(c, p + 1);
                    p = close < 0 ? text.Length : close;
                }
                else if (c == '(' && ch(p + 1) == ':')
                {
                    int close = text.IndexOf(":)", p + 2, StringComparison.Ordinal);
                    p = close < 0 ? text.Length : close + 1;
                }
                p++;
            }
            return p;
        }

        private StructuredQName resolveName(string lexical, NamespaceUri defaultUri, int offset)
        {
            try
            {
                return qNameParser.parse(lexical, defaultUri);
            }
            catch (XPathException e)
            {
                // The parser's own error code is used if it has one, and XPST0081 otherwise.
                grumble(e.Message, e.getErrorCodeQName()?.getLocalPart() ?? "XPST0081", offset);
                return null;
            }
        }

        /// <summary>The value of a namespace declaration attribute, which must be a literal (XQST0022).</summary>
        private string literalAttributeValue(int start, int end, int offset)
        {
            if (attributeValue(start, end) is StringLiteral s)
            {
                return s.stringify();
            }
            grumble("The value of a namespace declaration attribute must be a literal", "XQST0022", offset);
            return null;
        }

        /// <summary>
        /// The value of a direct attribute, between offsets start and end of the text: literal parts (references
        /// expanded, whitespace characters made spaces) and enclosed expressions, each made a string, concatenated.
        /// </summary>
        private Expression attributeValue(int start, int end)
        {
            // The quote character is the one just before the value.
            char quote = text[start - 1];
            List<Expression> parts = new List<Expression>();
            StringBuilder sb = new StringBuilder();
            pos = start;
            while (pos < end)
            {
                char c = text[pos];
                // A doubled quote, "{{" or "}}" each stands for one character.
                if (c == quote || ((c == '{' || c == '}') && ch(pos + 1) == c))
                {
                    sb.Append(c);
                    pos += 2;
                }
                else if (c == '}')
                {
                    grumble("'}' in an attribute value must be written as '}}'", "XPST0003", pos);
                }
                else if (c == '{')
                {
                    if (sb.Length > 0)
                    {
                        parts.Add(new StringLiteral(sb.ToString()));
                        sb.Clear();
                    }
                    pos++;
                    // parseEnclosedText leaves pos just after the closing "}".
                    parts.Add(stringify(parseEnclosedText(), false, env));
                }
                else if (c == '&')
                {
                    sb.Append(readReference());
                }
                else
                {
                    // Literal whitespace characters become spaces. Characters produced by
                    // references are kept as they are, so "&#10;" stays a newline.
                    sb.Append(Whitespace.isWhite(c) ? ' ' : c);
                    pos++;
                }
            }
            // An empty value still gives one empty string literal.
            if (sb.Length > 0 || parts.Count == 0)
            {
                parts.Add(new StringLiteral(sb.ToString()));
            }
            // A single part is used directly. More than one part is concatenated.
            return parts.Count == 1 ? parts[0] : systemCall("concat", parts.ToArray());
        }

        /// <summary>
        /// The content of a direct element, up to its end tag: text (references expanded, CDATA sections as they are),
        /// nested constructors, and enclosed expressions. Boundary whitespace is dropped unless the prolog preserves it;
        /// the atomic values of adjacent enclosed expressions are not joined by a space.
        /// </summary>
        private void parseElementContent(List<Expression> content, int start)
        {
            StringBuilder sb = new StringBuilder();
            bool significant = false, lastEnclosed = false;
            void flush()
            {
                // Text is kept only if it is significant or boundary space is preserved.
                // Whitespace between two child elements is dropped, but "&#32;" is kept.
                if (sb.Length > 0 && (significant || module.isPreserveBoundarySpace()))
                {
                    content.Add(new ValueOf(new StringLiteral(sb.ToString()), false, false));
                    lastEnclosed = false;
                }
                sb.Clear();
                significant = false;
            }
            while (true)
            {
                if (pos >= text.Length)
                {
                    grumble("The element constructor has no end tag", "XPST0003", start);
                }
                char c = text[pos];
                if (at("</"))
                {
                    flush();
                    return;
                }
                if (at("<![CDATA["))
                {
                    int end = text.IndexOf("]]>", pos, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        grumble("Unclosed CDATA section", "XPST0003", pos);
                    }
                    // CDATA content is copied verbatim, with no reference expansion, and always
                    // counts as significant.
                    sb.Append(text, pos + 9, end - pos - 9);
                    significant = true;
                    pos = end + 3;
                }
                else if (c == '<')
                {
                    flush();
                    content.Add(parseDirectNode());
                    lastEnclosed = false;
                }
                else if ((c == '{' || c == '}') && ch(pos + 1) == c)
                {
                    sb.Append(c);
                    significant = true;
                    pos += 2;
                }
                else if (c == '{')
                {
                    flush();
                    // Two enclosed expressions with nothing kept between them get an empty text
                    // node between them, so their atomic values are not joined by a space:
                    // <a>{1}{2}</a> gives "12".
                    if (lastEnclosed)
                    {
                        content.Add(new ValueOf(new StringLiteral(""), false, false));
                    }
                    pos++;
                    // Under no-preserve, the enclosed value is copied with only the namespaces its
                    // nodes use.
                    content.Add(copied(parseEnclosedText()));
                    lastEnclosed = true;
                }
                else if (c == '}')
                {
                    grumble("'}' in element content must be written as '}}'", "XPST0003", pos);
                }
                else if (c == '&')
                {
                    sb.Append(readReference());
                    significant = true;
                }
                else
                {
                    significant |= !Whitespace.isWhite(c);
                    sb.Append(c);
                    pos++;
                }
            }
        }

        /// <summary>``[ text `{ Expr }` text ]``: the literal text and the interpolated values (made strings) concatenated.</summary>
        private Expression parseStringConstructor()
        {
            int start = t.currentTokenStartOffset;
            text = t.getInput();
            // This skips the opening "``[".
            pos = start + 3;
            List<Expression> parts = new List<Expression>();
            StringBuilder sb = new StringBuilder();
            while (!at("]``"))
            {
                if (pos >= text.Length)
                {
                    grumble("Unclosed string constructor", "XPST0003", start);
                }
                if (at("`{"))
                {
                    // The literal part is added even when it is empty, so literals and
                    // interpolations alternate.
                    parts.Add(new StringLiteral(sb.ToString()));
                    sb.Clear();
                    pos += 2;
                    parts.Add(stringify(parseEnclosedText(), false, env));
                    // The "}" of an interpolation must be followed by a backtick.
                    expect('`');
                }
                else
                {
                    // Text in a string constructor is taken as it is, with no reference expansion.
                    sb.Append(text[pos++]);
                }
            }
            pos += 3;
            parts.Add(new StringLiteral(sb.ToString()));
            // With no interpolations there is a single literal, which is returned without concat.
            Expression result = parts.Count == 1 ? parts[0] : systemCall("concat", parts.ToArray());
            // The tokenizer resumes after the constructor as if after an operand.
            resume(pos, true);
            setLocation(result, start);
            return result;
        }
    }
}
