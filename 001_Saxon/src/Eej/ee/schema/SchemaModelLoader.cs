/*
 * Rebuilds a PreparedSchema from a serialized SCM document by receiving its parse events and
 * turning each element into schema components. startElement asks the handler of the enclosing
 * element for a handler for each child, so the handlers on the stack mirror the document's
 * nesting. Each handler creates or fills in one component and registers it under its id in a
 * shared map. References by id to components that may only appear later are not resolved during
 * the parse; they are queued as Fixup and PendingEdge records. After the parse, load checks the
 * checksum, rebuilds the complex types with any state machines read from the document, applies the
 * fixups and wires the queued edges, then elaborates the components and builds and checks all
 * automata before returning the schema.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// An object that constructs the <c>PreparedSchema</c> model from the serialized
    /// Saxon Schema Component Model (SCM) document output by the schema compiler.
    /// </summary>

    public class SchemaModelLoader : ProxyReceiver
    {
        /// <summary>
        /// Narrowed to EnterpriseConfiguration in the constructor. Handlers reach it through the
        /// loader to allocate names in the name pool, build XPath evaluators, look up schemas
        /// already known by uuid and read the configured XSD version.
        /// </summary>
        private readonly EnterpriseConfiguration config;
        /// <summary>
        /// Every component that carries an id in the document, keyed by that id. Fixups,
        /// makeTypeReference and the pending edges all resolve their targets here, so every id they
        /// name must have been registered by the end of the parse, wherever it appears in the
        /// document.
        /// </summary>
        private readonly Dictionary<string, SchemaComponent> components = new Dictionary<string, SchemaComponent>(100);
        /// <summary>
        /// Each target namespace seen on a component during the parse, including the anonymous
        /// namespace given to unnamed types. After parsing, load gives each one status 3 in the
        /// schema.
        /// </summary>
        private readonly HashSet<NamespaceUri> targetNamespaces = new HashSet<NamespaceUri>(10);
        /// <summary>
        /// Model groups created inline by ModelGroupHandler. They carry no id and so are not in
        /// components; they are kept here so that load can still elaborate them after the
        /// components with ids.
        /// </summary>
        private readonly HashSet<SchemaComponent> anonComponents = new HashSet<SchemaComponent>(100);
        /// <summary>
        /// The schema under construction. Handlers add global declarations, types, groups and
        /// notations to it while parsing, and load returns this same object.
        /// </summary>
        private readonly PreparedSchema schema;
        /// <summary>
        /// Set by load before parsing starts, because SchemaHandler may already need it at the root
        /// element. The post-parse steps use it for transitions, substitution groups, elaboration
        /// and automata.
        /// </summary>
        private SchemaCompiler compiler;
        /// <summary>
        /// State machines read from finiteStateMachine elements, keyed by the identity of the
        /// complex type that owns them. load passes the machine recorded for a type, if any, to
        /// rebuildComplexType.
        /// </summary>
        private readonly IdentityHashMap<UserComplexType, Saxon.Eej.ee.schema.fsa.FiniteStateMachine> pendingCompilations = new IdentityHashMap<UserComplexType, Saxon.Eej.ee.schema.fsa.FiniteStateMachine>();
        /// <summary>
        /// Deferred id references in the order they were queued. load applies them after the
        /// complex types are rebuilt and before the edges are wired.
        /// </summary>
        private readonly IList<Fixup> fixups = new List<Fixup>();
        /// <summary>
        /// One handler per open element. startElement pushes and endElement pops, so the top is
        /// always the handler of the innermost open element and is asked for the handlers of its
        /// children.
        /// </summary>
        private readonly Stack<SCMNodeHandler> handlerStack = new Stack<SCMNodeHandler>();
        /// <summary>
        /// Transitions read from the document, kept until every state and every term exists. load
        /// resolves them after the fixups have run.
        /// </summary>
        private readonly IList<PendingEdge> pendingEdges = new List<PendingEdge>();

        /// <summary>
        /// Value of the root element's dmk attribute, or null. When it is set, load rejects a file
        /// whose checksum is not correct even if no checksum was found in the file.
        /// </summary>
        private string dmk;

        /// <summary>
        /// Tags that tell Fixup.apply which property of its source to set. Only their distinctness
        /// matters; each appears in exactly one case of the switch in apply.
        /// </summary>
        private const int FIXUP_ELEMENT_TYPE = 1;
        private const int FIXUP_ELEMENT_SUBSTITUTION_GROUP = 2;
        private const int FIXUP_ATTRIBUTE_TYPE = 11;
        private const int FIXUP_ALTERNATIVE_TYPE = 12;

        private const int FIXUP_COMPLEX_TYPE_BASE_TYPE = 21;
        private const int FIXUP_COMPLEX_TYPE_SIMPLE_TYPE = 22;
        private const int FIXUP_COMPLEX_TYPE_OPEN_CONTENT_SUFFIX = 23;
        private const int FIXUP_COMPLEX_TYPE_OPEN_CONTENT_INTERLEAVE = 24;

        private const int FIXUP_SIMPLE_TYPE_ITEM_TYPE = 31;
        private const int FIXUP_SIMPLE_TYPE_MEMBER_TYPE = 32;
        private const int FIXUP_SIMPLE_TYPE_BASE_TYPE = 33;
        private const int FIXUP_ATTRIBUTE_USE_DECLARATION = 41;
        private const int FIXUP_ATTRIBUTE_WILDCARD_REF = 42;
        private const int FIXUP_ELEMENT_PARTICLE_REF = 51;
        private const int FIXUP_ELEMENT_WILDCARD_REF = 52;
        private const int FIXUP_MODEL_GROUP_PARTICLE_REF = 61;
        private const int FIXUP_KEYREF_KEY = 62;
        private const int FIXUP_IDENTITY_CONSTRAINT_REF = 63;

        /// <summary>
        /// Events this class does not override go on to a Sink, which discards them; the overrides
        /// below consume the element structure. The parse options strip schema validation so the
        /// SCM input is read without validation, and the configuration must be an
        /// EnterpriseConfiguration or the cast throws.
        /// </summary>
        public SchemaModelLoader(Configuration config) : base(new Sink(config.makePipelineConfiguration()))
        {
            ParseOptions options = config.getParseOptions().withSchemaValidationMode(Validation.STRIP);
            getPipelineConfiguration().setParseOptions(options);
            this.config = (EnterpriseConfiguration)config;

            schema = new PreparedSchema((EnterpriseConfiguration)config);
        }

        /// <summary>
        /// Parses the source through a checksum filter into this receiver, then completes the model
        /// in a fixed order: namespace status, complex-type rebuild, fixups, edges, substitution
        /// groups, elaboration, type maps and automata. If the root's uuid matches a schema the
        /// configuration already knows, that schema is returned instead and none of those steps
        /// run.
        /// </summary>
        public PreparedSchema load(Source source)
        {
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            pipe.setParseOptions(config.getParseOptions().withSchemaValidationMode(Validation.STRIP));
            pipe.setHostLanguage(Api.HostLanguage.XML_SCHEMA);
            // The compiler is stored in the field before parsing, because SchemaHandler uses it at
            // the root element when the document asks for the function-namespace schema to be
            // copied in, and the later steps use the same instance.
            SchemaCompiler compiler = config.newSchemaCompiler();
            this.compiler = compiler;
            // The filter sits in front of this receiver, so every event passes through it before
            // reaching startElement; it compares a checksum already present in the file with the
            // events it has seen.
            CheckSumFilter checker = new CheckSumFilter(this);
            checker.setCheckExistingChecksum(true);
            try
            {
                // Drives the whole parse; every handler runs inside this call, and all components
                // exist as unresolved shells when it returns.
                Sender.send(source, checker, null);
            }
            catch (KnownSchemaException e)
            {
                // Thrown by SchemaHandler at the root when the uuid is already registered. The
                // parse stops at once and the registered schema is returned, so this loader's own
                // schema stays unfinished.
                return e.knownSchema;
            }

            // A wrong checksum is fatal only when a checksum was present in the file or the root
            // carried dmk. A file with neither is accepted as it stands, so both conditions must
            // be false for an unchecked file to load.
            if (!checker.isChecksumCorrect())
            {
                if (checker.isChecksumFound() || dmk != null)
                {
                    throw new XPathException("Invalid checksum in compiled schema file");
                }
            }

            // At this stage, all the schema-component facades are in place, but they are not fully populated.

            foreach (NamespaceUri uri in targetNamespaces)
            {
                // Status 3 is set for each namespace gathered from the component handlers, in
                // whatever order the set yields them.
                schema.setNamespaceStatus(uri, 3);
            }

            // Named types are rebuilt first, each complex type with the machine recorded for it in
            // pendingCompilations, if any. This happens before the fixups because the open-content
            // fixups read the machine from the compiled complex type.
            foreach (SchemaType type in schema.getAllNamedTypes())
            {
                if (type is UserComplexType)
                {
                    Saxon.Eej.ee.schema.fsa.FiniteStateMachine fsm = pendingCompilations.Get((UserComplexType)type);
                    schema.rebuildComplexType((UserComplexType)type, fsm);
                }
            }

            // Anonymous types are rebuilt the same way; handlers register them with
            // addAnonymousType when their URI is the anonymous namespace.
            foreach (SchemaType type in schema.getAllAnonymousTypes())
            {
                if (type is UserComplexType)
                {
                    Saxon.Eej.ee.schema.fsa.FiniteStateMachine fsm = pendingCompilations.Get((UserComplexType)type);
                    schema.rebuildComplexType((UserComplexType)type, fsm);
                }
            }

            try
            {
                // Fixups run in queue order. Each resolves its id through components, so a
                // reference works whether its target appeared before or after the referring
                // element in the document.
                foreach (Fixup fixup in fixups)
                {
                    fixup.apply(this);
                }

                // Edges are wired only now, when every state has been created by the state
                // handlers and every term is registered under its id. States are found by number
                // through the machine each edge recorded.
                foreach (PendingEdge edge in pendingEdges)
                {
                    Saxon.Eej.ee.schema.fsa.DeterminizedState from = (Saxon.Eej.ee.schema.fsa.DeterminizedState)edge.machine.getState(edge.fromState);
                    Saxon.Eej.ee.schema.fsa.DeterminizedState to = (Saxon.Eej.ee.schema.fsa.DeterminizedState)edge.machine.getState(edge.toState);
                    // The ##afterMax marker is not a component id. It comes from a state's
                    // afterMax attribute and becomes that state's max transition, labelled with
                    // the shared MaxOccursTerm instance.
                    if (edge.termId.Equals("##afterMax"))
                    {
                        Term t = Saxon.Eej.ee.schema.fsa.Edge.MaxOccursTerm.getInstance();
                        var e = new Saxon.Eej.ee.schema.fsa.Edge();
                        e.setTerm(t);
                        e.setTargetState(to);
                        from.setMaxTransition(e);
                    }
                    else
                    {
                        // Any other term id must name a registered component, otherwise the load
                        // fails. Element declarations become specific transitions, and every other
                        // term, such as a wildcard, a wildcard transition; both calls receive the
                        // compiler.
                        var term = (Term)components.Get(edge.termId);
                        if (term == null)
                        {
                            throw new SchemaException("Unresolved reference to term " + edge.termId);
                        }

                        var e = new Saxon.Eej.ee.schema.fsa.Edge();
                        e.setTargetState(to);
                        e.setTerm(term);
                        if (term is ElementDecl)
                        {
                            from.addSpecificTransition(e, compiler);
                        }
                        else
                        {
                            from.addWildcardTransition(compiler, e);
                        }
                    }
                }

                // The compiler is given the finished schema before the substitution groups are
                // fixed up and before any component is elaborated.
                compiler.setPreparedSchema(this.schema);
                foreach (var comp in components.Values)
                {
                    // Only global element declarations take part in the substitution-group step
                    // here; local declarations are skipped.
                    if (comp is ElementDecl && ((ElementDecl)comp).isGlobal())
                    {
                        ((ElementDecl)comp).fixupSubstitutionGroup(compiler);
                    }
                }

                // Components with ids are elaborated first, then the inline model groups from
                // anonComponents. Entries that are not UserSchemaComponent, such as wildcards or
                // identity constraints if they are not of that type, are skipped.
                foreach (var comp in components.Values)
                {
                    if (comp is UserSchemaComponent)
                    {
                        ((UserSchemaComponent)comp).elaborate(compiler);
                    }
                }

                foreach (var comp in anonComponents)
                {
                    if (comp is UserSchemaComponent)
                    {
                        ((UserSchemaComponent)comp).elaborate(compiler);
                    }
                }

                // Context-determined type maps for attributes and elements are built for each
                // compiled complex type after elaboration, and only after that are all automata
                // made and then checked.
                foreach (CompiledComplexType type in schema.getCompiledComplexTypes())
                {
                    type.makeContextDeterminedTypeMapForAttributes(schema);
                    type.makeContextDeterminedTypeMapForElements(schema);
                }

                compiler.makeAllAutomata();
                compiler.checkAllAutomata();
            }
            catch (SchemaException err)
            {
                // Schema errors from any post-parse step are reported as XPathException, the same
                // way startElement reports errors raised while parsing.
                throw new XPathException((Exception)err);
            }
            return this.schema;
        }

        /// <summary>
        /// Lets handlers and fixups reach the schema under construction, for example to look up a
        /// built-in type for an item value or the compiled form of a complex type.
        /// </summary>
        public PreparedSchema getSchema()
        {
            return this.schema;
        }

        /// <summary>
        /// The root element gets a SchemaHandler; every other element gets the handler its parent
        /// returns for the local name, and a null answer aborts the load with an error naming the
        /// parent's handler class. Only local names are used, so the namespace of SCM elements
        /// plays no part in dispatch.
        /// </summary>
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            SCMNodeHandler handler;
            if (handlerStack.Count == 0)
            {
                handler = new SchemaHandler();
            }
            else
            {
                handler = handlerStack.Peek().handleChildElement(elemName.getLocalPart());
                if (handler == null)
                {
                    throw new XPathException("No handler defined for element " + elemName.getLocalPart() + " in " + handlerStack.Peek().GetType().Name);
                }
            }

            // The loader is set after the handler is constructed, so handler constructors cannot
            // use it. AttributeGroupHandler overrides this setter to create its group, and
            // FiniteStateMachineHandler is given the loader in its constructor instead.
            handler.setSchemaModelLoader(this);
            // Pushed before processElementStart, so the matching endElement pops this very handler
            // and its child elements see it as their parent.
            handlerStack.Push(handler);
            try
            {
                handler.processElementStart(elemName.getLocalPart(), attributes, namespaces);
            }
            catch (KnownSchemaException)
            {
                // KnownSchemaException is itself a SchemaException, so it is rethrown here
                // untouched. Without this clause the one below would wrap it in an XPathException
                // and load could no longer catch it and return the known schema.
                throw;
            }
            catch (SchemaException err)
            {
                throw new XPathException((Exception)err);
            }
        }

        /// <summary>
        /// Whitespace between elements is ignored; any other text anywhere in the document aborts
        /// the load, since no handler reads character content.
        /// </summary>
        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (!Whitespace.isAllWhite(chars))
            {
                throw new XPathException("Character content not allowed in SCM document");
            }
        }

        /// <summary>
        /// Pops the handler of the closing element and lets it finish. Only ValueConstraintHandler
        /// does work here, because it needs all of its item children before it can build the
        /// constraint.
        /// </summary>
        public override void endElement()
        {
            handlerStack.Pop().processElementEnd();
        }

        /// <summary>
        /// Treats null as false and trims the value; only '1' and 'true' count as true, so 'TRUE',
        /// 'yes' or an empty string all give false.
        /// </summary>
        private static bool toBoolean(string s)
        {
            if (s == null)
            {
                return false;
            }

            s = s.Trim();
            return s.Equals("1") || s.Equals("true");
        }

        /// <summary>
        /// Turns a space-separated final or block value into a bit set: restriction 1, extension 2,
        /// union 4, list 8, substitution 16. For element declarations allowed is 1|2|16 = 19, so
        /// 'restriction substitution' gives 17. A null value, or one with no tokens, gives 0.
        /// </summary>
        public static int parseFinalOrBlock(string attrName, string finalValue, int allowed)
        {
            if (finalValue == null)
            {
                return 0;
            }

            // #all is recognised only as the whole trimmed value and returns every allowed bit at
            // once; for a complex type, with allowed 3, that is 3, not all five bits.
            if (Whitespace.trim(finalValue).Equals("#all"))
            {
                return allowed;
            }

            int fval = 0;
            var tok = new StringTokenizer(finalValue, " \t\n\r", false);
            while (tok.hasMoreTokens())
            {
                string w = (string)tok.nextToken();
                int p;
                switch (w)
                {
                    case "union":
                        p = 4;
                        break;
                    case "list":
                        p = 8;
                        break;
                    case "restriction":
                        p = 1;
                        break;
                    case "extension":
                        p = 2;
                        break;
                    case "substitution":
                        p = 16;
                        break;
                    default:
                        throw new SchemaException("Invalid " + Err.wrap(attrName, Err.ATTRIBUTE) + " value " + Err.wrap(w));
                }

                // A keyword outside the allowed set is an error: on a complex type 'list' gives 8
                // & ~3 = 8, which is not zero, so it throws. Repeating a keyword changes nothing
                // because the bits are ORed.
                if ((p & ~allowed) != 0)
                {
                    throw new SchemaException("The " + Err.wrap(attrName, Err.ATTRIBUTE) + " value " + Err.wrap(w) + " is not allowed here");
                }

                fval |= p;
            }

            return fval;
        }

        /// <summary>
        /// Builds a type reference whose target is already set. Called only from Fixup.apply, so by
        /// then every component id in the document is registered.
        /// </summary>
        private TypeReference makeTypeReference(string targetId)
        {
            // '#' plus a local name selects the built-in type with that name, e.g. '#decimal'; any
            // other value is an id looked up in components.
            if (targetId.StartsWith("#"))
            {
                SchemaType type = BuiltInType.getSchemaTypeByLocalName(targetId.Substring(1));
                var st1 = new TypeReference(type.getFingerprint(), config, (SourceLocator)null);
                st1.setTarget(type);
                return st1;
            }
            else
            {
                var target = (SchemaType)components.Get(targetId);
                var st2 = new TypeReference(target.getFingerprint(), config, (SourceLocator)null);
                st2.setTarget(target);
                return st2;
            }
        }

        /// <summary>
        /// Base for the per-element handlers. For each element startElement sets the loader and
        /// calls processElementStart; the handler is then asked once per child element for a child
        /// handler, after its own start has run, so fields set at the start are ready for children;
        /// processElementEnd runs when the element closes.
        /// </summary>
        private abstract class SCMNodeHandler
        {
            /// <summary>
            /// Set by setSchemaModelLoader after construction, so it is still null inside
            /// constructors.
            /// </summary>
            protected internal SchemaModelLoader loader;

            public abstract void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces);
            public abstract SCMNodeHandler handleChildElement(string localName);
            public abstract void processElementEnd();

            public virtual void setSchemaModelLoader(SchemaModelLoader loader)
            {
                this.loader = loader;
            }
        }

        /// <summary>
        /// Unwinds the parse when the root's uuid matches a schema the configuration already has,
        /// carrying that schema back to load.
        /// </summary>
        private class KnownSchemaException : SchemaException {
            public PreparedSchema knownSchema;

            public KnownSchemaException(PreparedSchema knownSchema) : base("Schema already known") {
                this.knownSchema = knownSchema;
            }
        }

        /// <summary>
        /// Handles the root element: reads its control attributes, then maps each top-level element
        /// name to a fresh handler. Any other name gets null, which startElement reports as an
        /// error.
        /// </summary>
        private class SchemaHandler : SCMNodeHandler
        {
            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                // A uuid that matches a schema already registered with the configuration stops the
                // load at this point with that schema.
                string uuid = attributes.getValue("uuid");
                if (uuid != null)
                {
                    PreparedSchema existing = loader.config.getSchemaForUuid(uuid);
                    if (existing != null)
                    {
                        throw new KnownSchemaException(existing);
                    }
                }
                // Only the exact value 'true' copies the configuration's function-namespace schema
                // into the new schema, using the compiler that load stored.
                string includeXsdNamespace = attributes.getValue("importFnNamespace");
                if (includeXsdNamespace != null && includeXsdNamespace.Equals("true"))
                {
                    loader.config.getSchemaForFnNamespace().copyTo(loader.schema, loader.compiler);
                }
                string xsdVersion = attributes.getValue("xsdVersion");
                // Versions are compared as strings in ordinal order; a document asking for a later
                // version than the configured XSD_VERSION is rejected, e.g. '1.1' against '1.0'
                // compares greater and throws.
                if (xsdVersion != null && string.Compare(xsdVersion, loader.config.getConfigurationProperty<string>(Feature<string>.XSD_VERSION), StringComparison.Ordinal) > 0)
                {
                    throw new SchemaException("Imported schema component model requires XSD version " + xsdVersion);
                }

                // Kept on the loader for the checksum rule in load. When present it is registered
                // with the configuration and the returned id is set on the schema, which
                // AssertionHandler later copies into each assertion's static context.
                loader.dmk = attributes.getValue("dmk");
                if (loader.dmk != null)
                {
                    loader.schema.setLocalLicenseId(loader.config.registerLocalLicense(loader.dmk));
                }
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                // unique, key and keyref share one handler, which picks the kind of constraint
                // from the local name it is given.
                return localName switch
                {
                    "element" => new ElementHandler(),
                    "attribute" => new AttributeHandler(),
                    "complexType" => new ComplexTypeHandler(),
                    "simpleType" => new SimpleTypeHandler(),
                    "attributeGroup" => new AttributeGroupHandler(),
                    "modelGroupDefinition" => new ModelGroupDefinitionHandler(),
                    "notation" => new NotationHandler(),
                    "wildcard" => new WildcardHandler(),
                    "unique" or "keyref" or "key" => new IdentityConstraintHandler(),
                    _ => null
                };
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds an element declaration from the element's attributes and registers it under its
        /// id. Child elements add identity constraint references, substitution-group heads, type
        /// alternatives and value constraints to the same declaration.
        /// </summary>
        private class ElementHandler : SCMNodeHandler
        {
            private ElementDecl elementDecl;

            public override SCMNodeHandler handleChildElement(string localName)
            {
                // These child handlers receive elementDecl, which is already set because this
                // handler's start ran before any child is seen.
                return localName switch
                {
                    "identityConstraint" => new IdentityConstraintReferenceHandler(elementDecl),
                    "substitutionGroupAffiliation" => new SubstitutionGroupAffiliationHandler(elementDecl),
                    "alternativeType" => new AlternativeTypeHandler(elementDecl),
                    "fixed" or "default" => new ValueConstraintHandler(elementDecl, localName),
                    _ => null
                };
            }

            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                EnterpriseConfiguration config = loader.config;
                string uid = attributes.getValue(NamespaceUri.NULL, "id");
                string name = attributes.getValue(NamespaceUri.NULL, "name");
                NamespaceUri uri = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "targetNamespace"));
                loader.targetNamespaces.Add(uri);
                bool isGlobal = toBoolean(attributes.getValue(NamespaceUri.NULL, "global"));
                bool nillable = toBoolean(attributes.getValue(NamespaceUri.NULL, "nillable"));
                bool isAbstract = toBoolean(attributes.getValue(NamespaceUri.NULL, "abstract"));
                string typeAtt = attributes.getValue(NamespaceUri.NULL, "type");
                string finalValue = attributes.getValue(NamespaceUri.NULL, "final");
                string defaultValue = attributes.getValue(NamespaceUri.NULL, "default");
                // Element final and block accept restriction, extension and substitution, the
                // allowed set 1|2|16.
                int finalProhibitions = parseFinalOrBlock("final", finalValue, 1 | 2 | 16);
                string block = attributes.getValue(NamespaceUri.NULL, "block");
                int blockSetting = parseFinalOrBlock("block", block, 1 | 2 | 16);
                elementDecl = new ElementDecl(config, isGlobal, null);
                elementDecl.setGeneratedId(uid);
                loader.components.Put(uid, elementDecl);
                // The name is built with an empty prefix; only the namespace and the local name
                // come from the document.
                elementDecl.setElementName(new StructuredQName("", uri, name));
                elementDecl.setAbstract(isAbstract);
                elementDecl.setNillable(nillable);
                elementDecl.setBlock(blockSetting);
                elementDecl.setFinalProhibitions(finalProhibitions);
                // The default attribute gives a DEFAULT constraint holding only the lexical text.
                // A fixed or default child element, handled later by ValueConstraintHandler, sets
                // a constraint after this one that also carries typed values.
                if (defaultValue != null)
                {
                    var vc = new ValueConstraint(ValueConstraint.Variety.DEFAULT,
                                                        StringView.tidy(defaultValue));
                    elementDecl.setValueConstraint(vc);
                }

                if (typeAtt != null)
                {
                    // A '#' prefix names a built-in type in the XSD namespace; this reference
                    // carries only the fingerprint, with no target, unlike those built by
                    // makeTypeReference. Any other value is an id resolved after parsing, since
                    // that type may appear later in the document.
                    if (typeAtt.StartsWith("#"))
                    {
                        int typefp = config.getNamePool()
                            .getFingerprint(NamespaceUri.SCHEMA, typeAtt.Substring(1));
                        elementDecl.setTypeReference(new TypeReference(typefp, config, (SourceLocator)null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(elementDecl, typeAtt, FIXUP_ELEMENT_TYPE));
                    }
                }

                // Only global declarations are added to the schema; local ones are reached through
                // the element particles that name them by id.
                if (isGlobal)
                {
                    loader.schema.addElementDecl(elementDecl);
                }

                // Every declaration, global or local, is recorded as a member of its own
                // substitution group.
                loader.schema.addSubstitutionGroupMember(elementDecl, elementDecl);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Records, for the enclosing element declaration, a deferred link to the head named by
        /// ref; the fixup adds the head's component name. Without a ref nothing is queued.
        /// </summary>
        private class SubstitutionGroupAffiliationHandler : SCMNodeHandler
        {
            private readonly ElementDecl elementDecl;

            public SubstitutionGroupAffiliationHandler(ElementDecl decl)
            {
                elementDecl = decl;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string uid = attributes.getValue(NamespaceUri.NULL, "ref");
                if (uid != null)
                {
                    loader.fixups.Add(new Fixup(elementDecl, uid, FIXUP_ELEMENT_SUBSTITUTION_GROUP));
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Compiles one type alternative's test expression and attaches the alternative to the
        /// enclosing element declaration.
        /// </summary>
        private class AlternativeTypeHandler : SCMNodeHandler
        {
            private readonly ElementDecl elementDecl;

            public AlternativeTypeHandler(ElementDecl decl)
            {
                elementDecl = decl;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                EnterpriseConfiguration config = loader.config;
                string test = attributes.getValue(NamespaceUri.NULL, "test");
                string baseURI = attributes.getValue(NamespaceUri.XML, "base");
                string externalDefaultNS = attributes.getValue(NamespaceUri.NULL, "defaultNamespace");
                string typeAtt = attributes.getValue(NamespaceUri.NULL, "type");
                var xpe = new XPathEvaluator(config);

                // The static context is set up before compiling: prefixes come from the exported
                // nsContext string, and the default element namespace and base URI from this
                // element's attributes.
                IndependentContext env = xpe.getStaticContext();

                NamespaceMap nsContext = PackageLoaderHE.fromExportedNamespaces(
                    attributes.getValue(NamespaceUri.NULL, "nsContext"));

                env.setNamespaceResolver(nsContext);
                env.setDefaultElementNamespace(NamespaceUri.of(externalDefaultNS));
                env.setBaseURI(baseURI);

                XPathExpression testExp;
                try
                {
                    testExp = xpe.createExpression(test);
                }
                catch (XPathException e)
                {
                    // Compile errors are rethrown as SchemaException, which startElement in turn
                    // reports as XPathException.
                    throw new SchemaException((Exception)e);
                }

                var alt = new TypeAlternative(loader.config, testExp, test);
                alt.setBaseURI(baseURI);
                alt.setDefaultElementNamespace(NamespaceUri.of(externalDefaultNS));
                alt.setNamespaceContext(nsContext);
                // The alternative starts with an empty parameter map.
                alt.setParameters(new Dictionary<StructuredQName, XPathVariable>());

                // The type attribute must be present here. As for element types, '#name' gives a
                // fingerprint-only reference to a built-in type and anything else is queued as a
                // fixup.
                if (typeAtt.StartsWith("#"))
                {
                    int typefp = config.getNamePool()
                        .getFingerprint(NamespaceUri.SCHEMA, typeAtt.Substring(1));
                    alt.setTypeReference(new TypeReference(typefp, loader.config, (SourceLocator)null));
                }
                else
                {
                    loader.fixups.Add(new Fixup(alt, typeAtt, FIXUP_ALTERNATIVE_TYPE));
                }

                elementDecl.addTypeAlternative(alt);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Adds a reference object to the enclosing element declaration at once and fills in its
        /// target constraint by id after parsing, so the constraint may be defined anywhere in the
        /// document.
        /// </summary>
        private class IdentityConstraintReferenceHandler : SCMNodeHandler
        {
            private readonly ElementDecl container;

            public IdentityConstraintReferenceHandler(ElementDecl container)
            {
                this.container = container;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string uid = attributes.getValue(NamespaceUri.NULL, "ref");
                var icr = new IdentityConstraintReference();
                container.addIdentityConstraint(icr);
                loader.fixups.Add(new Fixup(icr, uid, FIXUP_IDENTITY_CONSTRAINT_REF));
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds a unique, key or keyref constraint chosen by the element's local name and
        /// registers it under its id; selector and field children complete it.
        /// </summary>
        private class IdentityConstraintHandler : SCMNodeHandler
        {
            private IdentityConstraint identityConstraint;

            public override SCMNodeHandler handleChildElement(string localName)
            {
                // Both selector and field go to SelectorHandler, which tells them apart by the
                // local name.
                return localName switch
                {
                    "selector" => new SelectorHandler(identityConstraint),
                    "field" => new SelectorHandler(identityConstraint),
                    _ => null
                };
            }

            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string uid = attributes.getValue(NamespaceUri.NULL, "id");
                string name = attributes.getValue(NamespaceUri.NULL, "name");
                NamespaceUri uri = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "targetNamespace"));
                loader.targetNamespaces.Add(uri);
                string refer = attributes.getValue(NamespaceUri.NULL, "key");
                var structuredQName = new StructuredQName("", uri, name);
                switch (localName)
                {
                    case "unique":
                        identityConstraint = new Unique();
                        loader.components.Put(uid, identityConstraint);
                        break;
                    case "key":
                        identityConstraint = new Key();
                        loader.components.Put(uid, identityConstraint);
                        break;
                    case "keyref":
                        identityConstraint = new KeyRef();
                        loader.components.Put(uid, identityConstraint);
                        // A keyref's key attribute is an id; the referenced key is linked after
                        // parsing, since it may come later in the document.
                        loader.fixups.Add(new Fixup(identityConstraint, refer, FIXUP_KEYREF_KEY));
                        break;
                    default:
                        // SchemaHandler creates this handler only for these three names, so this
                        // branch is not reached through it.
                        throw new AssertionError("unknown IdentityConstraint " + localName);
                }

                // Configuration and name are set after the switch, so all three kinds get them the
                // same way.
                identityConstraint.setConfiguration(loader.config);
                identityConstraint.setConstraintName(structuredQName);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Parses a selector or field XPath into a pattern and attaches it to the enclosing
        /// identity constraint: a field is appended with addField, a selector replaces the
        /// constraint's selector.
        /// </summary>
        private class SelectorHandler : SCMNodeHandler {
            private readonly IdentityConstraint identityConstraint;

            public SelectorHandler(IdentityConstraint identityConstraint)
            {
                this.identityConstraint = identityConstraint;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string xpath = attributes.getValue(NamespaceUri.NULL, "xpath");
                bool isField = localName.Equals("field");
                NamespaceUri external = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "defaultNamespace"));
                // A fresh static context is built for each selector or field, with prefixes from
                // the exported nsContext attribute, the default namespace from defaultNamespace,
                // and language level 20 passed on to the parser.
                var env = new IndependentContext((Configuration)loader.config);
                NamespaceResolver nsContext = PackageLoaderHE.fromExportedNamespaces(
                    attributes.getValue(NamespaceUri.NULL, "nsContext"));
                env.setNamespaceResolver(nsContext);
                env.setDefaultElementNamespace(external);
                env.setXPathLanguageLevel(20);
                Pattern pattern;
                try
                {
                    var selectionParser = new SelectionParser(env);

                    // isField is passed to the parser, so the same code reads both kinds of
                    // expression.
                    pattern = selectionParser.parseSelector(xpath, env, isField);
                }
                catch (XPathException e)
                {
                    throw new SchemaException((Exception)e);
                }

                if (isField)
                {
                    var field = new IdentityField(xpath);
                    field.setSelection(pattern);
                    // The stored namespace context is the set of in-scope namespaces on this SCM
                    // element, not the nsContext map used to parse the pattern.
                    field.setNamespaceContext(namespaces);
                    field.setXPathDefaultNamespace(external);
                    identityConstraint.addField(field);
                }
                else
                {
                    var selector = new IdentitySelector(xpath);
                    selector.setSelection(pattern);
                    selector.setNamespaceContext(namespaces);
                    selector.setXPathDefaultNamespace(external);
                    identityConstraint.setSelector(selector);
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds an attribute declaration, registers it under its id, and adds it to the schema
        /// when global; fixed or default children set its value constraint.
        /// </summary>
        private class AttributeHandler : SCMNodeHandler
        {
            private AttributeDecl attributeDecl;

            public override SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("fixed") || localName.Equals("default"))
                {
                    return new ValueConstraintHandler(attributeDecl, localName);
                }

                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string uid = attributes.getValue(NamespaceUri.NULL, "id");
                string name = attributes.getValue(NamespaceUri.NULL, "name");
                NamespaceUri uri = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "targetNamespace"));
                loader.targetNamespaces.Add(uri);
                // Without a name attribute the qualified name stays null.
                StructuredQName attNameQ = null;
                if (name != null)
                {
                    attNameQ = new StructuredQName("", uri, name);
                }

                bool isGlobal = toBoolean(attributes.getValue(NamespaceUri.NULL, "global"));
                bool inheritable = toBoolean(attributes.getValue(NamespaceUri.NULL, "inheritable"));
                string typeAtt = attributes.getValue(NamespaceUri.NULL, "type");
                string defaultValue = attributes.getValue(NamespaceUri.NULL, "default");
                attributeDecl = new AttributeDecl(loader.config, isGlobal);
                loader.components.Put(uid, attributeDecl);
                // The fingerprint is allocated in the name pool from the namespace and the name
                // attribute.
                attributeDecl.setAttributeName(attNameQ, loader.config.getNamePool().allocateFingerprint(uri, name));
                attributeDecl.setInheritable(inheritable);
                if (defaultValue != null)
                {
                    var vc = new ValueConstraint(ValueConstraint.Variety.DEFAULT,
                                                        StringView.tidy(defaultValue));
                    attributeDecl.setValueConstraint(vc);
                }

                // Same rule as for element types: '#name' gives a fingerprint-only built-in
                // reference, anything else a deferred fixup.
                if (typeAtt != null)
                {
                    if (typeAtt.StartsWith("#"))
                    {
                        int typefp = loader.config.getNamePool()
                            .getFingerprint(NamespaceUri.SCHEMA, typeAtt.Substring(1));
                        attributeDecl.setTypeReference(new TypeReference(typefp, loader.config, (SourceLocator)null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(attributeDecl, typeAtt, FIXUP_ATTRIBUTE_TYPE));
                    }
                }

                if (isGlobal)
                {
                    loader.schema.addAttributeDecl(attributeDecl);
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds a complex type shell: name, base type, variety, simple content type, block and
        /// final. Its children add attribute uses, the attribute wildcard, the content particle,
        /// open content, assertions and any state machine read from the document.
        /// </summary>
        private class ComplexTypeHandler : SCMNodeHandler
        {
            internal UserComplexType complexType;

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return localName switch
                {
                    "openContent" => new OpenContentHandler(complexType),
                    "attributeUse" => new AttributeUseHandler(complexType),
                    "attributeWildcard" => new AttributeWildcardHandler(complexType),
                    "modelGroup" or "elementParticle" or "elementWildcard" or "modelGroupParticle" => new ParticleHandler(complexType),
                    "finiteStateMachine" => new FiniteStateMachineHandler(complexType, loader),
                    "assertion" => new AssertionHandler(complexType),
                    _ => null
                };
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                EnterpriseConfiguration config = loader.config;
                string uid = attributes.getValue(NamespaceUri.NULL, "id");
                string name = attributes.getValue(NamespaceUri.NULL, "name");
                NamespaceUri uri = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "targetNamespace"));
                int typefp;
                // An unnamed type gets a name in the anonymous namespace whose local name is its
                // id, e.g. id 'ct7' gives local name 'ct7' with a fingerprint allocated for it;
                // name and uri are overwritten so all later steps see the generated name.
                if (name == null)
                {
                    typefp = loader.config.getNamePool()
                        .allocateFingerprint(NamespaceUri.ANONYMOUS, uid);
                    name = uid;
                    uri = NamespaceUri.ANONYMOUS;
                }
                else
                {
                    typefp = loader.config.getNamePool()
                        .allocateFingerprint(uri, name);
                }

                loader.targetNamespaces.Add(uri);
                string baseAtt = attributes.getValue(NamespaceUri.NULL, "base");
                string variety = attributes.getValue(NamespaceUri.NULL, "variety");
                bool isAbstract = toBoolean(attributes.getValue(NamespaceUri.NULL, "abstract"));
                string derivationMethod = attributes.getValue(NamespaceUri.NULL, "derivationMethod");
                string simpleTypeAtt = attributes.getValue(NamespaceUri.NULL, "simpleType");
                complexType = new UserComplexType(config, (SourceLocator)null);
                // The combined attribute group is set empty here, before any child element of the
                // type is handled.
                complexType.setEmptyCombinedAttributeGroup();
                loader.components.Put(uid, complexType);
                complexType.setTypeName(new StructuredQName("", uri, name), typefp);
                if (baseAtt != null)
                {
                    if (baseAtt.StartsWith("#"))
                    {
                        int basefp = config.getNamePool()
                            .getFingerprint(NamespaceUri.SCHEMA, baseAtt.Substring(1));
                        complexType.setBaseTypeReference(new TypeReference(basefp, config, (SourceLocator)null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(complexType, baseAtt, FIXUP_COMPLEX_TYPE_BASE_TYPE));
                    }
                }

                // Any variety other than mixed, empty or simple, including a missing attribute,
                // means element-only.
                ComplexVariety compVariety = variety switch
                {
                    "mixed" => ComplexVariety.MIXED,
                    "empty" => ComplexVariety.EMPTY,
                    "simple" => ComplexVariety.SIMPLE,
                    _ => ComplexVariety.ELEMENT_ONLY
                };
                complexType.setVariety(compVariety);
                complexType.setAbstract(isAbstract);
                // The derivation method is stored as the text given in the document.
                complexType.setDerivationMethodName(derivationMethod);
                if (simpleTypeAtt != null)
                {
                    if (simpleTypeAtt.StartsWith("#"))
                    {
                        int stfp = config.getNamePool()
                            .getFingerprint(NamespaceUri.SCHEMA, simpleTypeAtt.Substring(1));
                        complexType.setSimpleContentTypeReference(new TypeReference(stfp, config, (SourceLocator)null));
                    }
                    else
                    {
                        loader.fixups.Add(
                            new Fixup(complexType, simpleTypeAtt, FIXUP_COMPLEX_TYPE_SIMPLE_TYPE));
                    }
                }

                // Because name was replaced by the id for unnamed types, it is the anonymous
                // namespace that routes a type to addAnonymousType; named types go to addType.
                if (name == null || uri == NamespaceUri.ANONYMOUS)
                {
                    loader.schema.addAnonymousType(complexType);
                }
                else
                {
                    loader.schema.addType(complexType);
                }

                string block = attributes.getValue(NamespaceUri.NULL, "block");
                // Complex types accept only restriction and extension, allowed set 1|2, in both
                // block and final.
                int blockSetting = parseFinalOrBlock("block", block, 1 | 2);
                complexType.setBlock(blockSetting);

                string finalValue = attributes.getValue(NamespaceUri.NULL, "final");
                int finalProhibitions = parseFinalOrBlock("final", finalValue, 1 | 2);
                complexType.setFinalProhibitions(finalProhibitions);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds an atomic, list or union type chosen by the variety attribute and registers it
        /// under its id; facet, assert and preprocess children add facets to it.
        /// </summary>
        private class SimpleTypeHandler : SCMNodeHandler
        {
            private UserSimpleType simpleType;

            public override SCMNodeHandler handleChildElement(string localName)
            {
                // Facet names are checked against the configured XSD version, so an element that
                // is a facet only in a later version gets no handler and stops the load.
                if (Facet.isFacetName(localName, loader.config.getXsdVersion()) || localName.Equals("assert"))
                {
                    return new FacetHandler(simpleType);
                }

                if (localName.Equals("preprocess"))
                {
                    return new PreprocessHandler(simpleType);
                }

                return null;
            }

            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                EnterpriseConfiguration config = loader.config;
                string uid = attributes.getValue(NamespaceUri.NULL, "id");
                string name = attributes.getValue(NamespaceUri.NULL, "name");
                NamespaceUri uri = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "targetNamespace"));
                int typefp;
                if (name == null)
                {
                    typefp = config.getNamePool()
                        .allocateFingerprint(NamespaceUri.ANONYMOUS, uid);
                    name = uid;
                    uri = NamespaceUri.ANONYMOUS;
                }
                else
                {
                    typefp = loader.config.getNamePool().allocateFingerprint(uri, name);
                }

                loader.targetNamespaces.Add(uri);
                string baseAtt = attributes.getValue(NamespaceUri.NULL, "base");
                string variety = attributes.getValue(NamespaceUri.NULL, "variety");
                string itemType = attributes.getValue(NamespaceUri.NULL, "itemType");
                string memberTypes = attributes.getValue(NamespaceUri.NULL, "memberTypes");
                // The variety attribute is required: a missing value or any other word is an
                // error.
                if ("atomic".Equals(variety))
                {
                    simpleType = new UserAtomicType(config);
                }
                else if ("list".Equals(variety))
                {
                    simpleType = new UserListType(config);
                }
                else if ("union".Equals(variety))
                {
                    simpleType = new UserUnionType(config);
                }
                else
                {
                    throw new SchemaException("Unknown simple type variety: " + variety);
                }

                loader.components.Put(uid, simpleType);
                simpleType.setTypeName(new StructuredQName("", uri, name), typefp);
                if (baseAtt != null)
                {
                    if (baseAtt.StartsWith("#"))
                    {
                        int basefp = loader.config.getNamePool()
                            .getFingerprint(NamespaceUri.SCHEMA, baseAtt.Substring(1));
                        simpleType.setBaseTypeReference(new TypeReference(basefp, loader.config, (SourceLocator)null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(simpleType, baseAtt, FIXUP_SIMPLE_TYPE_BASE_TYPE));
                    }
                }

                if (itemType != null)
                {
                    if (itemType.StartsWith("#"))
                    {
                        // The item type is set through a cast to UserListType, so itemType goes
                        // together with list variety.
                        int itemfp = loader.config.getNamePool()
                            .getFingerprint(NamespaceUri.SCHEMA, itemType.Substring(1));
                        ((UserListType)simpleType).setItemTypeReference(new TypeReference(itemfp, loader.config, (SourceLocator)null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(simpleType, itemType, FIXUP_SIMPLE_TYPE_ITEM_TYPE));
                    }
                }

                // Each member type is queued as a fixup, built-in '#' ones included, because
                // makeTypeReference handles both forms; e.g. '#integer st3' queues two fixups,
                // applied in that order, so member order is kept.
                if (memberTypes != null)
                {
                    var tok = new StringTokenizer(memberTypes, " \t\n\r");
                    while (tok.hasMoreTokens())
                    {
                        string member = (string)tok.nextToken();
                        loader.fixups.Add(new Fixup(simpleType, member, FIXUP_SIMPLE_TYPE_MEMBER_TYPE));
                    }
                }

                if (name == null || uri == NamespaceUri.ANONYMOUS)
                {
                    loader.schema.addAnonymousType(simpleType);
                }
                else
                {
                    loader.schema.addType(simpleType);
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Creates its group in setSchemaModelLoader, the first point at which the configuration is
        /// reachable, so the group exists before processElementStart and before any child handler
        /// asks for it.
        /// </summary>
        private class AttributeGroupHandler : SCMNodeHandler
        {
            private AttributeGroupDecl group;

            public override void setSchemaModelLoader(SchemaModelLoader loader)
            {
                base.setSchemaModelLoader(loader);
                group = new AttributeGroupDecl(loader.config);
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return localName switch
                {
                    "attributeUse" => new AttributeUseHandler(group),
                    "attributeWildcard" => new AttributeWildcardHandler(group),
                    _ => null
                };
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string id = attributes.getValue(NamespaceUri.NULL, "id");
                string name = attributes.getValue(NamespaceUri.NULL, "name");
                NamespaceUri uri = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "targetNamespace"));
                loader.targetNamespaces.Add(uri);
                StructuredQName attNameQ = null;
                // The name reads targetNamespace again. An unnamed group keeps a null name but is
                // still registered by id and added to the schema.
                if (name != null)
                {
                    attNameQ = new StructuredQName("",
                                                         NamespaceUri.of(
                                                             attributes.getValue(NamespaceUri.NULL, "targetNamespace")),
                                                         name);
                }

                loader.components.Put(id, group);
                group.setAttributeGroupName(attNameQ);
                loader.schema.addAttributeGroup(group);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds a notation from its name, system id and public id, registers it under its id and
        /// adds it to the schema.
        /// </summary>
        private class NotationHandler : SCMNodeHandler
        {
            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                var notation = new Notation(loader.config, null);
                string id = attributes.getValue(NamespaceUri.NULL, "id");
                string name = attributes.getValue(NamespaceUri.NULL, "name");
                NamespaceUri uri = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "targetNamespace"));
                loader.targetNamespaces.Add(uri);
                StructuredQName notName;
                // An unnamed notation gets prefix 'anon' in the anonymous namespace with its id as
                // local name.
                if (name == null)
                {
                    notName = new StructuredQName("anon",
                                                         NamespaceUri.ANONYMOUS,
                                                         id);
                }
                else
                {
                    notName = new StructuredQName("",
                                                         NamespaceUri.of(
                                                             attributes.getValue(NamespaceUri.NULL, "targetNamespace")),
                                                         name);
                }

                notation.setNotationName(notName);
                string systemId = attributes.getValue(NamespaceUri.NULL, "systemId");
                notation.setNotationSystemId(systemId);
                string publicId = attributes.getValue(NamespaceUri.NULL, "publicId");
                notation.setNotationPublicId(publicId);
                loader.components.Put(id, notation);
                loader.schema.addNotation(notation);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Reuses ModelGroupHandler's child handling but replaces its start: it builds a named
        /// ModelGroupDefinition, registers it by id so model-group particle fixups can find it, and
        /// sets group so particle children are added to it. It is not put in anonComponents; load
        /// elaborates it through components.
        /// </summary>
        private class ModelGroupDefinitionHandler : ModelGroupHandler
        {
            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string id = attributes.getValue(NamespaceUri.NULL, "id");
                string name = attributes.getValue(NamespaceUri.NULL, "name");
                NamespaceUri uri = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "targetNamespace"));
                loader.targetNamespaces.Add(uri);
                // The group name is built from the targetNamespace and name attributes with an
                // empty prefix.
                StructuredQName groupName =
                    new StructuredQName("",
                                        NamespaceUri.of(
                                            attributes.getValue(NamespaceUri.NULL, "targetNamespace")),
                                        name);
                var mgd = new ModelGroupDefinition(loader.config, null);
                mgd.setModelGroupName(groupName);
                loader.components.Put(id, mgd);
                loader.schema.addGroup(mgd);
                group = mgd;
            }
        }

        /// <summary>
        /// Creates an attribute use inside the enclosing complex type or attribute group and links
        /// it to its declaration by id after parsing.
        /// </summary>
        private class AttributeUseHandler : SCMNodeHandler
        {
            private readonly SchemaComponent container;
            private AttributeUse attributeUse;

            public AttributeUseHandler(SchemaComponent container)
            {
                this.container = container;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("fixed") || localName.Equals("default"))
                {
                    return new ValueConstraintHandler(attributeUse, localName);
                }

                return null;
            }

            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                bool required = toBoolean(attributes.getValue(NamespaceUri.NULL, "required"));
                bool inheritable = toBoolean(attributes.getValue(NamespaceUri.NULL, "inheritable"));
                string refAtt = attributes.getValue(NamespaceUri.NULL, "ref");
                string defaultValue = attributes.getValue(NamespaceUri.NULL, "default");
                attributeUse = new AttributeUse(loader.config);
                // inheritable is passed on as 1 or 0.
                attributeUse.setInheritable(inheritable ? 1 : 0);
                // Any container that is not a UserComplexType is treated as an AttributeGroupDecl.
                if (container is UserComplexType)
                {
                    ((UserComplexType)container).addNonInheritedAttributeUse(attributeUse);
                }
                else
                {
                    ((AttributeGroupDecl)container).addAttributeUse(attributeUse);
                }

                // required true gives REQUIRED; a missing or false value gives OPTIONAL.
                attributeUse.setUse(required ? Optionality.REQUIRED : Optionality.OPTIONAL);
                if (defaultValue != null)
                {
                    var vc = new ValueConstraint(ValueConstraint.Variety.DEFAULT, StringView.tidy(defaultValue));
                    attributeUse.setValueConstraint(vc);
                }

                loader.fixups.Add(new Fixup(attributeUse, refAtt, FIXUP_ATTRIBUTE_USE_DECLARATION));
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Adds one facet to the enclosing simple type. For an assert element nothing is built
        /// here; its assertion child, through AssertionHandler, adds the assertion facet instead.
        /// </summary>
        private class FacetHandler : SCMNodeHandler
        {
            private readonly UserSimpleType simpleType;

            public FacetHandler(UserSimpleType simpleType)
            {
                this.simpleType = simpleType;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("assertion"))
                {
                    return new AssertionHandler(simpleType);
                }

                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                if (!localName.Equals("assert"))
                {
                    string value = attributes.getValue(NamespaceUri.NULL, "value");
                    // The facet is made from its element name and value attribute, with this
                    // element's in-scope namespaces.
                    Facet facet = Facet.makeFacet(localName, value, loader.config, namespaces);
                    string fixedValue = attributes.getValue(NamespaceUri.NULL, "fixed");
                    // fixed is set only when the attribute exists; otherwise the facet keeps
                    // whatever makeFacet gave it.
                    if (fixedValue != null)
                    {
                        facet.setFixed(toBoolean(fixedValue));
                    }

                    // Pattern facets are marked not to be merged, take any flags, and are compiled
                    // now, before being added to the type.
                    if (facet is PatternFacet)
                    {
                        ((PatternFacet)facet).setDoNotMerge(true);
                        string flags = attributes.getValue(NamespaceUri.NULL, "flags");
                        if (flags != null)
                        {
                            ((PatternFacet)facet).setFlags(flags);
                        }

                        ((PatternFacet)facet).compile(null);
                    }

                    simpleType.addFacet(facet);
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Creates its preprocess facet and adds it to the simple type in the constructor, which
        /// needs no loader; assertion children supply the facet's actions.
        /// </summary>
        private class PreprocessHandler : SCMNodeHandler
        {
            private readonly PreprocessFacet facet;

            public PreprocessHandler(UserSimpleType simpleType)
            {
                facet = new PreprocessFacet();
                simpleType.addFacet(facet);
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("assertion"))
                {
                    // Assertion children fill the action first and the reverse action second, as
                    // AssertionHandler decides.
                    return new AssertionHandler(facet);
                }

                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string fixedValue = attributes.getValue(NamespaceUri.NULL, "fixed");
                if (fixedValue != null)
                {
                    facet.setFixed(toBoolean(fixedValue));
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Creates one particle from the element's local name and attaches it to the enclosing
        /// model group, appended in document order, or to the complex type as its content particle.
        /// </summary>
        private class ParticleHandler : SCMNodeHandler
        {
            private readonly SchemaComponent container;
            private Particle particle;

            public ParticleHandler(SchemaComponent container)
            {
                this.container = container;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                // These children belong under a model-group particle, since the particle is cast
                // to ModelGroupParticle to be the group's referrer.
                return localName switch
                {
                    "sequence" => new ModelGroupHandler((ModelGroupParticle)particle),
                    "choice" => new ModelGroupHandler((ModelGroupParticle)particle),
                    "all" => new ModelGroupHandler((ModelGroupParticle)particle),
                    _ => null
                };
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                switch (localName)
                {
                    case "elementParticle":
                        particle = new ElementParticle(loader.config, null);
                        break;
                    case "elementWildcard":
                        particle = new ElementWildcard(loader.config);
                        break;
                    case "modelGroupParticle":
                        particle = new ModelGroupParticle(loader.config, null);
                        break;
                    default:
                        throw new SchemaException("Unknown kind of particle " + localName);
                }

                // minOccurs defaults to 1 and maxOccurs to -1, which also stands for 'unbounded';
                // e.g. minOccurs='0' maxOccurs='unbounded' gives 0 and -1, and no attributes give
                // 1 and -1.
                string minOccurs = attributes.getValue(NamespaceUri.NULL, "minOccurs");
                int min = 1;
                if (minOccurs != null)
                {
                    min = Utils.ParseInt(minOccurs.Trim());
                }

                particle.setMinOccurs(min);
                string maxOccurs = attributes.getValue(NamespaceUri.NULL, "maxOccurs");
                int max = -1;
                if (maxOccurs != null)
                {
                    maxOccurs = maxOccurs.Trim();
                    if (!maxOccurs.Equals("unbounded"))
                    {
                        max = Utils.ParseInt(maxOccurs);
                    }
                }

                particle.setMaxOccurs(max);
                // Element particles and element wildcards always queue a ref fixup. A model-group
                // particle does so only when it has a ref, since an inline group sets its target
                // directly through ModelGroupHandler.
                if (particle is ElementParticle)
                {
                    string refAtt = attributes.getValue(NamespaceUri.NULL, "ref");
                    loader.fixups.Add(new Fixup(particle, refAtt, FIXUP_ELEMENT_PARTICLE_REF));
                }
                else if (particle is ModelGroupParticle)
                {
                    string refer = attributes.getValue(NamespaceUri.NULL, "ref");
                    if (refer != null)
                    {
                        loader.fixups.Add(new Fixup(particle, refer, FIXUP_MODEL_GROUP_PARTICLE_REF));
                    }
                }
                else if (particle is ElementWildcard)
                {
                    string refAtt = attributes.getValue(NamespaceUri.NULL, "ref");
                    loader.fixups.Add(new Fixup(particle, refAtt, FIXUP_ELEMENT_WILDCARD_REF));
                }
                else
                {
                    throw new IllegalStateException("Unknown particle " + particle.GetType().Name);
                }

                // Any container other than a model group or a complex type is rejected with its
                // type name.
                if (container is ModelGroup)
                {
                    ((ModelGroup)container).addParticle(particle);
                }
                else if (container is UserComplexType)
                {
                    ((UserComplexType)container).setParticle(particle);
                }
                else
                {
                    throw new IllegalArgumentException(container.GetType().Name);
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Creates a sequence, choice or all group from the local name; particle children are added
        /// to it in document order.
        /// </summary>
        private class ModelGroupHandler : SCMNodeHandler
        {
            /// <summary>
            /// The inline model-group particle whose target is this group, or null when a subclass
            /// builds a group definition.
            /// </summary>
            private readonly ModelGroupParticle referrer;
            /// <summary>
            /// Protected so ModelGroupDefinitionHandler can set it and reuse handleChildElement
            /// unchanged.
            /// </summary>
            protected internal ModelGroup group;

            public ModelGroupHandler()
            {
                referrer = null;
            }

            public ModelGroupHandler(ModelGroupParticle referrer)
            {
                this.referrer = referrer;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return localName switch
                {
                    "elementParticle" => new ParticleHandler(group),
                    "elementWildcard" => new ParticleHandler(group),
                    "modelGroupParticle" => new ParticleHandler(group),
                    _ => null
                };
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                switch (localName)
                {
                    case "sequence":
                        group = new SequenceModelGroup();
                        break;
                    case "choice":
                        group = new ChoiceModelGroup();
                        break;
                    case "all":
                        group = new AllModelGroup();
                        break;
                    default:
                        throw new SchemaException("Unknown kind of model group " + localName);
                }

                // An inline group becomes its particle's target at once, with no id and no fixup.
                if (referrer != null)
                {
                    referrer.setTarget(group);
                }

                // Inline groups have no id and are not in components, so they are recorded here
                // for elaboration in load.
                loader.anonComponents.Add((SchemaComponent)group);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Compiles an assertion's test and attaches the result to its container: a complex type
        /// gets it directly, a simple type as an assertion facet, a preprocess facet as its action
        /// or reverse action.
        /// </summary>
        private class AssertionHandler : SCMNodeHandler
        {
            private readonly object container;

            public AssertionHandler(object container)
            {
                this.container = container;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string test = attributes.getValue(NamespaceUri.NULL, "test");
                string baseURI = attributes.getValue(NamespaceUri.XML, "base");
                NamespaceUri externalDefaultNS = NamespaceUri.of(attributes.getValue(NamespaceUri.NULL, "defaultNamespace"));
                string sweep = attributes.getValue(NamespaceUri.NULL, "sweep");
                XPathEvaluator xpe;
                // Complex types compile with XSDAssert.CustomizedXPath; every other container uses
                // a plain evaluator.
                if (container is UserComplexType)
                {
                    xpe = new XSDAssert.CustomizedXPath(loader.config);
                }
                else
                {
                    xpe = new XPathEvaluator(loader.config);
                }
                
                IndependentContext env = xpe.getStaticContext();
                NamespaceMap nsContext = PackageLoaderHE.fromExportedNamespaces(
                    attributes.getValue(NamespaceUri.NULL, "nsContext"));
                env.setNamespaceResolver(nsContext);
                env.setBaseURI(baseURI);
                env.setDefaultElementNamespace(externalDefaultNS);
                // The license id copied from the schema was set by SchemaHandler at the root
                // element, which is always handled before any assertion.
                env.getPackageData().setLocalLicenseId(loader.schema.getLocalLicenseId());
                env.setSchemaAware(true);
                
                // $value is declared for simple types, simple-content complex types and preprocess
                // facets, and otherwise whenever the test text contains '$value' anywhere, even
                // inside a string literal; value stays null when it is not declared.
                bool simpleContent =
                    container is UserSimpleType || container is UserComplexType uc && uc.isSimpleContent();
                XPathVariable value = null;
                if (simpleContent || container is PreprocessFacet || test.Contains("$value"))
                {
                    value = env.declareVariable(NamespaceUri.NULL, "value");
                }

                XPathExpression exp;
                try
                {
                    exp = xpe.createExpression(test);
                }
                catch (XPathException e)
                {
                    throw new SchemaException((Exception)e);
                }

                var ass = new Assertion(loader.config, exp, value,
                                        new Dictionary<StructuredQName, XPathVariable>(), test);
                ass.setStaticContext(env);

                if (sweep != null)
                {
                    // sweep must be the exact name of a Sweep member, since Enum.Parse throws for
                    // any other text.
                    ass.setSweep((Saxon.Eej.ee.stream.Sweep)Enum.Parse(typeof(Saxon.Eej.ee.stream.Sweep), sweep));
                }

                // Only complex-type assertions without a sweep return failing nodes.
                ass.setReturnsFailingNodes(container is UserComplexType && sweep == null);
                if (container is UserComplexType)
                {
                    ((UserComplexType)container).addAssertion(ass);
                }
                else if (container is UserSimpleType)
                {
                    var af = new AssertionFacet(ass);
                    ((UserSimpleType)container).addFacet(af);
                }
                else if (container is PreprocessFacet)
                {
                    // The first assertion under a preprocess facet becomes its action and any
                    // later one its reverse action.
                    if (((PreprocessFacet)container).getAction() == null)
                    {
                        ((PreprocessFacet)container).setAction(ass);
                    }
                    else
                    {
                        ((PreprocessFacet)container).setReverseAction(ass);
                    }
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Queues an open-content fixup for the enclosing complex type, naming the wildcard by id;
        /// mode 'suffix' selects suffix and every other value interleave.
        /// </summary>
        private class OpenContentHandler : SCMNodeHandler
        {
            private readonly UserComplexType container;

            public OpenContentHandler(UserComplexType container)
            {
                this.container = container;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string wildcardAtt = attributes.getValue(NamespaceUri.NULL, "wildcard");
                string mode = attributes.getValue(NamespaceUri.NULL, "mode");
                if (mode.Equals("suffix"))
                {
                    loader.fixups.Add(new Fixup(container,
                                                wildcardAtt,
                                                FIXUP_COMPLEX_TYPE_OPEN_CONTENT_SUFFIX));
                }
                else
                {
                    loader.fixups.Add(new Fixup(container,
                                                wildcardAtt,
                                                FIXUP_COMPLEX_TYPE_OPEN_CONTENT_INTERLEAVE));
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Creates an attribute wildcard on the enclosing attribute group or complex type and links
        /// the wildcard component named by ref after parsing; any other container is rejected.
        /// </summary>
        private class AttributeWildcardHandler : SCMNodeHandler
        {
            private readonly SchemaComponent container;

            public AttributeWildcardHandler(SchemaComponent container)
            {
                this.container = container;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                // The configuration comes from the receiver's pipeline and is cast to
                // EnterpriseConfiguration.
                var att = new AttributeWildcard((EnterpriseConfiguration)loader.getConfiguration());
                if (container is AttributeGroupDecl)
                {
                    ((AttributeGroupDecl)container).setAnyAttribute(att);
                }
                else if (container is UserComplexType)
                {
                    ((UserComplexType)container).setNonInheritedAnyAttribute(att);
                }
                else
                {
                    throw new IllegalArgumentException(container.GetType().Name);
                }

                loader.fixups.Add(new Fixup(att, attributes.getValue(NamespaceUri.NULL, "ref"), FIXUP_ATTRIBUTE_WILDCARD_REF));
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Handles a fixed or default child element: item children add typed values, and at the end
        /// the collected values and lexical form become a value constraint on the container.
        /// </summary>
        private class ValueConstraintHandler : SCMNodeHandler
        {
            private readonly SchemaComponent container;
            private string lexicalForm;
            private readonly string variety;

            /// <summary>
            /// Filled by ItemHandler, one value per item child, in document order.
            /// </summary>
            private readonly IList<AtomicValue> atomicValues = new List<AtomicValue>(4);

            public ValueConstraintHandler(SchemaComponent container, string variety)
            {
                this.container = container;
                this.variety = variety;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("item"))
                {
                    return new ItemHandler(this);
                }

                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                lexicalForm = attributes.getValue(NamespaceUri.NULL, "lexicalForm");
            }

            /// <summary>
            /// Runs after every item child has been handled. One item gives that value itself; none
            /// or several give an AtomicArray, e.g. three list items give a three-item array and no
            /// items an empty one.
            /// </summary>
            public override void processElementEnd()
            {
                AtomicSequence val;
                if (atomicValues.Count == 1)
                {
                    val = atomicValues[0];
                }
                else
                {
                    val = new AtomicArray(atomicValues);
                }

                // Containers that do not implement ComponentWithValueConstraint are left
                // unchanged.
                if (container is ComponentWithValueConstraint)
                {
                    // The variety comes from the element name: 'fixed' gives FIXED and 'default'
                    // DEFAULT; a missing lexicalForm stays null.
                    var vc = new ValueConstraint(
                        variety.Equals("fixed") ? ValueConstraint.Variety.FIXED :
                            ValueConstraint.Variety.DEFAULT,
                        lexicalForm == null ? null : StringView.tidy(lexicalForm));
                    vc.setValue(val);
                    ((ComponentWithValueConstraint)container).setValueConstraint(vc);
                }
            }

            public void appendAtomicValue(AtomicValue item)
            {
                atomicValues.Add(item);
            }
        }

        /// <summary>
        /// Converts one item child into an atomic value and appends it to the enclosing
        /// ValueConstraintHandler.
        /// </summary>
        private class ItemHandler : SCMNodeHandler
        {
            private readonly ValueConstraintHandler container;

            public ItemHandler(ValueConstraintHandler container)
            {
                this.container = container;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string type = attributes.getValue(NamespaceUri.NULL, "type");
                // type is '#' plus a local name in the XSD namespace, e.g. '#decimal', looked up
                // in the schema and cast to BuiltInAtomicType.
                var itemType = (BuiltInAtomicType)loader.getSchema().getSchemaType(
                    new StructuredQName("", NamespaceUri.SCHEMA,
                                        type.Substring(1)));
                string itemValue = attributes.getValue(NamespaceUri.NULL, "value");
                string itemUri = attributes.getValue(NamespaceUri.NULL, "namespace");
                AtomicValue val;
                try
                {
                    // Without a namespace attribute the value is converted from its lexical form
                    // and the first item of the result is kept.
                    if (itemUri == null)
                    {
                        val = (AtomicValue)itemType.getTypedValue(StringView.tidy(itemValue),
                                                                  null,
                                                                  loader.config.getConversionRules()).head();
                    }
                    else
                    {
                        NamespaceUri uri = NamespaceUri.of(itemUri);
                        // With a namespace attribute the value is a lexical QName split into
                        // prefix and local part and combined with the given URI into a QName or
                        // NOTATION value; any other type is an assertion error.
                        string[] lp = NameChecker.getQNameParts(itemValue);
                        if (itemType.Equals(BuiltInAtomicType.QNAME))
                        {
                            val = new QNameValue(lp[0], uri, lp[1]);
                        }
                        else if (itemType.Equals(BuiltInAtomicType.NOTATION))
                        {
                            val = new NotationValue(lp[0], uri, lp[1]);
                        }
                        else
                        {
                            throw new AssertionError("Unknown namespace-sensitive type " + type);
                        }
                    }
                }
                catch (Exception err) when (err is QNameException || err is XPathException)
                {
                    // QName and XPath errors become SchemaException, which startElement reports as
                    // XPathException.
                    throw new SchemaException(err);
                }

                container.appendAtomicValue(val);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds a wildcard component. An id is optional, but only a wildcard with an id can be
        /// reached by the fixups and edges that name it.
        /// </summary>
        private class WildcardHandler : SCMNodeHandler
        {
            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                var wildcard = new Wildcard((EnterpriseConfiguration)loader.getConfiguration());
                string id = attributes.getValue(NamespaceUri.NULL, "id");
                if (id != null)
                {
                    loader.components.Put(id, wildcard);
                }

                string pc = attributes.getValue(NamespaceUri.NULL, "processContents");
                wildcard.setProcessContents(pc);
                string constraint = attributes.getValue(NamespaceUri.NULL, "constraint");
                // any adds no namespace rule; not adds each listed namespace as disallowed;
                // enumeration first allows no namespace and then adds each listed one. '##local'
                // means no namespace in both lists, and a missing or other constraint is an error.
                switch (constraint)
                {
                    case "any":
                        break;
                    case "not":
                        var ntok = new StringTokenizer(attributes.getValue(NamespaceUri.NULL, "namespaces"), " \t\n\r");
                        while (ntok.hasMoreTokens())
                        {
                            string wns = (string)ntok.nextToken();
                            wildcard.addDisallowedNamespace(wns.Equals("##local")
                                                    ? NamespaceUri.NULL
                                                    : NamespaceUri.of(wns));
                        }

                        break;
                    case "enumeration":
                        wildcard.setNoNamespacesAllowed();
                        var etok = new StringTokenizer(attributes.getValue(NamespaceUri.NULL, "namespaces"), " \t\n\r");
                        while (etok.hasMoreTokens())
                        {
                            string wns = (string)etok.nextToken();
                            wildcard.addAllowedNamespace(wns.Equals("##local")
                                                ? NamespaceUri.NULL
                                                : NamespaceUri.of(wns));
                        }

                        break;
                    default:
                        throw new SchemaException("Unknown wildcard constraint " + constraint);
                }

                string notQName = attributes.getValue(NamespaceUri.NULL, "notQName");
                // notQName tokens are ##defined, ##definedSibling, or Clark names such as
                // {uri}local, which are allocated in the name pool and reduced to their
                // fingerprint with FP_MASK.
                if (notQName != null)
                {
                    NamePool pool = loader.getNamePool();
                    var qtok = new StringTokenizer(notQName, " \r\t\n");
                    while (qtok.hasMoreTokens())
                    {
                        string nws = (string)qtok.nextToken();
                        if ("##defined".Equals(nws))
                        {
                            wildcard.setDisallowDefinedNames(true);
                        }
                        else if ("##definedSibling".Equals(nws))
                        {
                            wildcard.setDisallowDefinedSiblings(true);
                        }
                        else
                        {
                            int fp = pool.allocateClarkName(nws);
                            wildcard.addDisallowedQName(fp & NamePool.FP_MASK);
                        }
                    }
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Creates a machine for the enclosing complex type in its constructor and records it in
        /// pendingCompilations, which is why the loader is passed in: setSchemaModelLoader has not
        /// run yet. State children fill in the machine.
        /// </summary>
        private class FiniteStateMachineHandler : SCMNodeHandler
        {
            private readonly Saxon.Eej.ee.schema.fsa.FiniteStateMachine fsm;

            public FiniteStateMachineHandler(UserComplexType complexType, SchemaModelLoader loader)
            {
                fsm = new Saxon.Eej.ee.schema.fsa.FiniteStateMachine(complexType, true);
                loader.pendingCompilations.Put(complexType, fsm);
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("state"))
                {
                    return new FiniteStateMachineStateHandler(this);
                }

                return null;
            }

            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
            }

            public Saxon.Eej.ee.schema.fsa.FiniteStateMachine getFiniteStateMachine()
            {
                return fsm;
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Creates or reuses one state of the machine and sets its final flag, occurrence limits
        /// and any after-max transition.
        /// </summary>
        private class FiniteStateMachineStateHandler : SCMNodeHandler
        {
            private readonly FiniteStateMachineHandler fsmHandler;
            private Saxon.Eej.ee.schema.fsa.DeterminizedState state;

            public FiniteStateMachineStateHandler(FiniteStateMachineHandler fsmHandler)
            {
                this.fsmHandler = fsmHandler;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("edge"))
                {
                    return new FiniteStateMachineEdgeHandler(fsmHandler, state);
                }

                return null;
            }

            public override void processElementStart(string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string nr = attributes.getValue(NamespaceUri.NULL, "nr");
                Saxon.Eej.ee.schema.fsa.FiniteStateMachine fsm = fsmHandler.getFiniteStateMachine();
                // State '0' is the machine's initial state, which already exists; any other number
                // creates a new state, and nr itself is not passed to it.
                if (nr.Equals("0"))
                {
                    state = (Saxon.Eej.ee.schema.fsa.DeterminizedState)fsm.getInitialState();
                }
                else
                {
                    state = new Saxon.Eej.ee.schema.fsa.DeterminizedState(fsm);
                }

                string isFinal = attributes.getValue(NamespaceUri.NULL, "final");
                state.setFinalState(toBoolean(isFinal));
                string minOccurs = attributes.getValue(NamespaceUri.NULL, "minOccurs");
                string maxOccurs = attributes.getValue(NamespaceUri.NULL, "maxOccurs");
                // Limits are set only when both attributes exist, and 'unbounded' becomes -1; e.g.
                // 2 and 'unbounded' give limits 2 and -1.
                if (minOccurs != null && maxOccurs != null)
                {
                    state.setLimits(Utils.ParseInt(minOccurs),
                                    maxOccurs.Equals("unbounded") ? -1 : Utils.ParseInt(maxOccurs));
                }

                string afterMax = attributes.getValue(NamespaceUri.NULL, "afterMax");
                // The after-max transition is queued with the marker ##afterMax and both states by
                // number, since the target state may not have been created yet.
                if (afterMax != null)
                {
                    var edge = new PendingEdge();
                    edge.machine = fsm;
                    edge.termId = "##afterMax";
                    edge.fromState = Utils.ParseInt(nr);
                    edge.toState = Utils.ParseInt(afterMax);
                    loader.pendingEdges.Add(edge);
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Queues one transition from the enclosing state to the numbered target state, labelled
        /// with a term id; load resolves both later.
        /// </summary>
        private class FiniteStateMachineEdgeHandler : SCMNodeHandler
        {
            private readonly FiniteStateMachineHandler fsm;
            private readonly Saxon.Eej.ee.schema.fsa.DeterminizedState state;

            public FiniteStateMachineEdgeHandler(
                FiniteStateMachineHandler fsm, Saxon.Eej.ee.schema.fsa.DeterminizedState state)
            {
                this.fsm = fsm;
                this.state = state;
            }

            public override SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(
                string localName, AttributeMap attributes, NamespaceMap namespaces)
            {
                string term = attributes.getValue(NamespaceUri.NULL, "term");
                int toState = Utils.ParseInt(attributes.getValue(NamespaceUri.NULL, "to"));
                var edge = new PendingEdge();
                edge.machine = fsm.getFiniteStateMachine();
                // The source is recorded by the number the state itself reports, the target by the
                // to attribute.
                edge.fromState = state.getStateNumber();
                edge.toState = toState;
                edge.termId = term;
                loader.pendingEdges.Add(edge);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// A transition read from the document: its machine, two state numbers, and a term id or
        /// the ##afterMax marker.
        /// </summary>
        private class PendingEdge {
            public Saxon.Eej.ee.schema.fsa.FiniteStateMachine machine;
            public int fromState;
            public int toState;
            public string termId;
        }

        /// <summary>
        /// One deferred reference: the object to update, the id it names, and a tag choosing which
        /// property apply sets.
        /// </summary>
        private class Fixup {
            private readonly object source;
            private readonly string targetId;
            private readonly int property;

            public Fixup(object source, string targetId, int property)
            {
                this.source = source;
                this.targetId = targetId;
                this.property = property;
            }

            /// <summary>
            /// Looks up the target by id and sets the property the tag selects; a tag with no case
            /// does nothing.
            /// </summary>
            public void apply(SchemaModelLoader loader)
            {
                switch (property)
                {
                    case FIXUP_ELEMENT_TYPE:
                        ((ElementDecl)source).setTypeReference(loader.makeTypeReference(targetId));
                        break;
                    case FIXUP_ELEMENT_SUBSTITUTION_GROUP:
                        // The head is recorded by its component name, not as an object.
                        var head = (ElementDecl)loader.components.Get(targetId);
                        ((ElementDecl)source).addSubstitutionGroupHead(head.getComponentName());
                        break;
                    case FIXUP_ALTERNATIVE_TYPE:
                        ((TypeAlternative)source).setTypeReference(loader.makeTypeReference(targetId));
                        break;
                    case FIXUP_ATTRIBUTE_TYPE:
                        ((AttributeDecl)source).setTypeReference(loader.makeTypeReference(targetId));
                        break;
                    case FIXUP_COMPLEX_TYPE_BASE_TYPE:
                        ((UserComplexType)source).setBaseTypeReference(loader.makeTypeReference(targetId));
                        break;
                    case FIXUP_COMPLEX_TYPE_SIMPLE_TYPE:
                        ((UserComplexType)source)
                            .setSimpleContentTypeReference(loader.makeTypeReference(targetId));
                        break;
                    // Both open-content cases set the wildcard on the type and, when the compiled
                    // type already has a machine, on the machine too; suffix passes false and
                    // interleave true.
                    case FIXUP_COMPLEX_TYPE_OPEN_CONTENT_SUFFIX:
                        var wprime = (Wildcard)loader.components.Get(targetId);
                        var ctprime = (UserComplexType)source;
                        ctprime.setOpenContentWildcard(wprime, "suffix", true);
                        Saxon.Eej.ee.schema.fsa.FiniteStateMachine fsm =
                            loader.getSchema().getCompiledComplexType(ctprime).getFiniteStateMachine();
                        if (fsm != null)
                        {
                            fsm.setOpenContentWildcard(wprime, false);
                        }

                        break;
                    case FIXUP_COMPLEX_TYPE_OPEN_CONTENT_INTERLEAVE:
                        var w = (Wildcard)loader.components.Get(targetId);
                        var ct = (UserComplexType)source;
                        ct.setOpenContentWildcard(w, "interleave", true);
                        Saxon.Eej.ee.schema.fsa.FiniteStateMachine fsmp = loader.getSchema()
                            .getCompiledComplexType(ct)
                            .getFiniteStateMachine();
                        if (fsmp != null)
                        {
                            fsmp.setOpenContentWildcard(w, true);
                        }

                        break;
                    case FIXUP_SIMPLE_TYPE_ITEM_TYPE:
                        ((UserListType)source).setItemTypeReference(loader.makeTypeReference(targetId));
                        break;
                    case FIXUP_SIMPLE_TYPE_MEMBER_TYPE:
                        ((UserUnionType)source).addMemberTypeReference(loader.makeTypeReference(targetId));
                        break;
                    case FIXUP_SIMPLE_TYPE_BASE_TYPE:
                        ((UserSimpleType)source).setBaseTypeReference(loader.makeTypeReference(targetId));
                        break;
                    case FIXUP_ATTRIBUTE_USE_DECLARATION:
                        // Attribute uses, element particles and model-group particles keep both
                        // the target object and its component name.
                        var decl = (AttributeDecl)loader.components.Get(targetId);
                        ((AttributeUse)source).setTarget(decl);
                        ((AttributeUse)source).setTargetComponentName(decl.getComponentName());
                        break;
                    case FIXUP_ATTRIBUTE_WILDCARD_REF:
                        var vetRef = (Wildcard)loader.components.Get(targetId);
                        ((AttributeWildcard)source).setWildcard(vetRef);
                        break;
                    case FIXUP_ELEMENT_PARTICLE_REF:
                        var element = (ElementDecl)loader.components.Get(targetId);
                        ((ElementParticle)source).setTarget(element);
                        ((ElementParticle)source).setTargetComponentName(element.getComponentName());
                        break;
                    case FIXUP_ELEMENT_WILDCARD_REF:
                        var ewRef = (Wildcard)loader.components.Get(targetId);
                        ((ElementWildcard)source).setWildcard(ewRef);
                        break;
                    case FIXUP_MODEL_GROUP_PARTICLE_REF:
                        // The target of a model-group particle ref is cast to ModelGroupDefinition
                        // to read its name, so it must be a group definition.
                        var mgRef = (ModelGroup)loader.components.Get(targetId);
                        ((ModelGroupParticle)source).setTarget(mgRef);
                        ((ModelGroupParticle)source).setTargetComponentName(
                            ((ModelGroupDefinition)mgRef).getModelGroupName());
                        break;
                    case FIXUP_KEYREF_KEY:
                        // A keyref is given both its key object and that key's constraint name.
                        var key = (IdentityConstraint)loader.components.Get(targetId);
                        ((KeyRef)source).setTargetKey(key);
                        ((KeyRef)source).setTargetComponentName(key.getConstraintName());
                        break;
                    case FIXUP_IDENTITY_CONSTRAINT_REF:
                        var target = (IdentityConstraint)loader.components.Get(targetId);
                        ((IdentityConstraintReference)source).setTarget(target);
                        break;
                }
            }
        }
    }
}
