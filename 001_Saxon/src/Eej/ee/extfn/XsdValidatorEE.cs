/*
 * Compiles an XML Schema once from an options map, then returns a function item that validates a
 * document, element or attribute node against it and answers with a result map. `call` gathers
 * schema sources from inline `xs:schema` nodes and from resolved locations. It compiles them and
 * merges them with the imported schema when asked. It then fixes the validation mode and optional
 * top-level type, and captures these in a lambda. Each call of that lambda copies the node through
 * a validating receiver, while a copy informee and `LocalInvalidityHandler` share a one-slot list
 * that ties each failure to the element being copied. The collected failures are turned into maps
 * of error details.
 */
using System;
using System.Collections.Generic;
using Saxon.Callbacks;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Eej.functions.qt4;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.extfn
{
    /// <summary>
    /// Does all schema loading and compilation when `call` runs, so the function it returns only
    /// has to validate.
    /// </summary>
    public class XsdValidatorEE : XsdValidator
    {

        /// <summary>
        /// The first argument, if present, is the options map; everything else is fixed here and
        /// captured by the returned function.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Configuration config = context.getConfiguration();

            // When there is no argument, or its value is null, an empty map is used, so every
            // option takes the default that `processSuppliedOptions` supplies.
            MapItem initialOptions = arguments.Length >= 1 ? (MapItem)arguments[0].head() : null;
            initialOptions ??= EmptyMap.INSTANCE_40;
            IDictionary<string, GroundedValue> options = 
                getDetails().optionDetails.processSuppliedOptions(initialOptions, context, 40);

            Schema baseSchema = null;
            // When true, the schema imported into the static context becomes the base schema, used
            // alone or merged with any schemas supplied through options.
            if (MapUtils.Get(options, "use-imported-schema").effectiveBooleanValue())
            {
                baseSchema = getRetainedStaticContext().getImportedSchema();
            }

            IList<Source> sourceList = new List<Source>();
            Schema schema;

       
            // Inline schemas are taken as active sources without further checks on their content.
            foreach (NodeInfo s in MapUtils.Get(options, "schema").asIterable())
            {
                // Only an element named `schema` in the XML Schema namespace is accepted; any
                // other node raises XPTY0004 before any compilation happens.
                if (s.getNodeKind() == Type.ELEMENT &&
                    s.getLocalPart().Equals("schema") &&
                    s.getNamespaceUri().Equals(NamespaceUri.SCHEMA))
                {
                    sourceList.Add(s.asActiveSource());
                    // presume that the user knows what they are doing
                }
                else
                {
                    throw new XPathException("Supplied schema node is not of type element(xs:schema)", "XPTY0004");
                }
            }

            // Each location is resolved against the static base URI, and the resolvers are tried
            // in order: the context's, then the configuration's, then a direct resolver.
            foreach (Item i in MapUtils.Get(options, "schema-location").asIterable())
            {
                try
                {
                    string relativeURI = i.getStringValue();
                    JJ_ResourceRequest request = new JJ_ResourceRequest();
                    request.relativeUri = relativeURI;
                    request.baseUri = getRetainedStaticContext().getStaticBaseUriString();
                    request.uri = ResolveURI.makeAbsolute(relativeURI, request.baseUri).ToString();
                    request.nature = "http://www.w3.org/2001/XMLSchema";
                    Source source = request.resolve(
                        new JJ_ResourceResolver[]
                        {
                            context.getResourceResolver(), config.getResourceResolver(), new DirectResourceResolver(config)
                        });
                    sourceList.Add(source);
                }
                catch (UriFormatException)
                {
                    // A `UriFormatException` raised while making the URI absolute or resolving it
                    // is turned into an `XPathException` naming the unresolved string.
                    throw new XPathException("Unable to resolve URI " + i.getStringValue());
                }
            }

            // The cast requires an `EnterpriseConfiguration`; the compiler object is also used
            // below to validate and recompile the schema.
            SchemaCompiler envelope = new SchemaCompiler((EnterpriseConfiguration)config);
            // There are three cases: with sources, they are loaded and merged with an imported
            // `PreparedSchema` if there is one; with no sources and no base, an empty schema is
            // used; otherwise the imported schema is used as it stands.
            if (sourceList.Count != 0)
            {
                schema = envelope.loadSources(sourceList);
                // If there is an imported schema, merge the two.
                if (baseSchema is PreparedSchema imp)
                {
                    schema = PreparedSchema.merge(imp, (PreparedSchema)schema);
                }
            }
            else if (baseSchema == null)
            {
                schema = context.getConfiguration().emptySchema();
            }
            else
            {
                schema = baseSchema;
            }

            // protect the next statement against the case of an empty icm:schema element.
            if (schema is MinimalSchema)
            {
                schema = config.emptySchema();
            }
            ((PreparedSchema)schema).validate(envelope);

            // Force build of all schema components, as this may fail with good diagnostics, and we don't 
            // want it to fail when the validation function is called in streaming mode
            envelope.recompile();

            // Mode choice: an explicit `validation-mode` wins, with "strict" giving STRICT and any
            // other string giving LAX; failing that, a supplied type gives BY_TYPE; otherwise
            // STRICT. For example, options containing only a `type` yield BY_TYPE.
            StringValue validationMode = (StringValue)MapUtils.Get(options, "validation-mode");
            QNameValue topLevelType = (QNameValue)MapUtils.Get(options, "type");
            int finalValidationMode;
            if (validationMode != null)
            {
                finalValidationMode = validationMode.getStringValue().Equals("strict") ?
                    Validation.STRICT : Validation.LAX;
            } else if (topLevelType != null)
            {
                finalValidationMode = Validation.BY_TYPE;
            } else
            {
                finalValidationMode = Validation.STRICT;
            }
            SchemaType finalType = null;
            // The type is looked up now, so an unknown type name fails when the function is
            // created, not when it is first called.
            if (topLevelType != null)
            {
                finalType = schema.getSchemaType(topLevelType.getStructuredQName());
                if (finalType == null)
                {
                    throw new XPathException("Type " + topLevelType.getStructuredQName().getEQName() + " not found in schema");
                }
            }
            // These locals are the values the lambda captures.
            SchemaType finalTopLevelType = finalType;
            Schema finalSchema = schema;

            // Both flags are read once and shared by every call of the returned function.
            bool buildTree = MapUtils.Get(options, "return-typed-node").effectiveBooleanValue();
            bool reportErrors = MapUtils.Get(options, "return-error-details").effectiveBooleanValue();

            // Each call builds its own parse options, error lists and pipeline, so calls do not
            // share error state. The pipeline comes from the outer `context` captured at creation,
            // not from `cxt`.
            return new CallableFunction(new CallableDelegate.Lambda((cxt, args) =>
            {
                NodeInfo node = (NodeInfo)args[0].head();
                ParseOptions parseOptions = new ParseOptions()
                    .withSchemaValidationMode(finalValidationMode)
                    .withTopLevelType(finalTopLevelType)
                    .withExpandAttributeDefaults(true)
                    .withContinueAfterValidationErrors(reportErrors);

                // This holds at most one node, the element most recently reported by the copy
                // informee; the informee replaces it each time, and `LocalInvalidityHandler` reads
                // it.
                IList<NodeInfo> currentErrorNode = new List<NodeInfo>(1);
                PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
                
                pipe.setParseOptions(parseOptions);
                pipe.setXPathContext(context);
                // The CopyInformee records the current element being processed, so that
                // validation errors can be associated with it when error details are reported.
                pipe.setCopyInformee(element => {
                    currentErrorNode.Clear();
                    currentErrorNode.Add(element);
                    return null;
                });

                // Failures reach this list from the handler when error details are requested, or
                // from the catch block below.
                IList<Invalidity> errorList = new List<Invalidity>();
                if (reportErrors)
                {
                    // The handler reaches the element and document validators through the
                    // `parseOptions` passed to them below; the attribute branch does not use it.
                    parseOptions = parseOptions.withInvalidityHandler(
                        new LocalInvalidityHandler(config, currentErrorNode, errorList));
                }

                NodeInfo resultNode = null;

                try
                {
                    switch (node.getNodeKind())
                    {
                        case Type.ELEMENT:
                        {

                            // A `SequenceCollector` keeps the typed copy when a typed node must be
                            // returned; a `Sink` discards the output, so only validation takes
                            // place.
                            SequenceReceiver seq = buildTree ?
                                new SequenceCollector(pipe) :
                                new Sink(pipe);

                            // The node's own name is set as the required top-level element name.
                            parseOptions = parseOptions.withTopLevelElement(
                                NameOfNode.makeName(node).getStructuredQName());
                            Receiver validator = finalSchema.getElementValidator(seq, parseOptions, Loc.NONE);
                            validator.setPipelineConfiguration(seq.getPipelineConfiguration());
                            
                            validator.setSystemId(node.getBaseURI());
                            // Copying with all namespaces streams the node through the validator
                            // into `seq`; the first collected item is the typed element.
                            node.copy(validator, CopyOptions.ALL_NAMESPACES, Loc.NONE);
                            resultNode = buildTree ? (NodeInfo)((SequenceCollector)seq).getFirstItem() : null;
                            break;
                        }

                        case Type.ATTRIBUTE:
                        {
                            // Attributes bypass the receiver pipeline. With a top-level type, the
                            // value is checked directly against that simple type. Otherwise the
                            // schema is searched by the attribute's name in strict or lax mode.
                            SchemaType top = parseOptions.getTopLevelType();
                            int mode = parseOptions.getSchemaValidationMode();
                            SimpleType type;
                            if (top != null)
                            {
                                if (top.isComplexType())
                                {
                                    throw new XPathException(
                                        "Validation of an attribute node requires a simple type, not a complex type");
                                }

                                // Validate the given attribute against a simple type supplied as a schema
                                // component. This doesn't involve the attribute name; no xsi:type is
                                // looked for.
                                type = (SimpleType)top;
                                // `DummyNamespaceResolver` is passed, so the value is checked
                                // without any namespace bindings from the source node; a failure
                                // becomes XTTE1540.
                                var failure = type.validateContent(node.getUnicodeStringValue(), DummyNamespaceResolver.INSTANCE, context.getConfiguration().getConversionRules());
                                if (failure != null) {
                                    var fail = new ValidationFailure("Attribute value " + Err.wrap(node.getUnicodeStringValue(), Err.VALUE) + " does not match the required type " + top.getDescription() + ". " + failure.getMessage());
                                    fail.setSchemaType(top);
                                    fail.setErrorCode("XTTE1540");
                                    throw fail.makeException();
                                }
                            }
                            else
                            {
                                if (mode == Validation.STRICT || mode == Validation.LAX)
                                {
                                    try
                                    {
                                        type = finalSchema.validateAttribute(node.getQName(),
                                            node.getUnicodeStringValue(), mode);
                                    }
                                    catch (ValidationException e)
                                    {
                                        // The validation error becomes a type error through
                                        // `maybeWithErrorCode`, with XTTE1510 in strict mode and
                                        // XTTE1515 in lax mode.
                                        throw XPathException.makeXPathException(e)
                                            .maybeWithErrorCode(mode == Validation.STRICT ? "XTTE1510" : "XTTE1515")
                                            .withXPathContext(context)
                                            .asTypeError();
                                    }
                                }
                                else
                                {
                                    // In any other mode the value is annotated as
                                    // `xs:untypedAtomic`.
                                    type = BuiltInAtomicType.UNTYPED_ATOMIC;
                                }
                            }

                            if (buildTree)
                            {
                                // The typed result is a parentless attribute with the source's
                                // name and value, annotated with the type found above.
                                Orphan o = new Orphan(config);
                                o.setNodeKind(Type.ATTRIBUTE);

                                o.setNodeName(NameOfNode.makeName(node));
                                o.setStringValue(node.getUnicodeStringValue());
                                o.setTypeAnnotation(type);
                                resultNode = o;
                            }
                            break;
                        }

                        case Type.DOCUMENT:
                        {
                            // The document case is the same as the element case, except that the
                            // document validator receives the base URI and no top-level element
                            // name is set.
                            SequenceReceiver seq;
                            if (buildTree)
                            {
                                seq = new SequenceCollector(pipe);
                            } else {
                                seq = new Sink(pipe);
                            }
                                
                            Receiver validator = finalSchema.getDocumentValidator(seq,
                                node.getBaseURI(), parseOptions, null);
                            validator.setPipelineConfiguration(seq.getPipelineConfiguration());
                           
                            validator.setSystemId(node.getBaseURI());
                            node.copy(validator, CopyOptions.ALL_NAMESPACES, Loc.NONE);
                            resultNode = buildTree ? (NodeInfo)((SequenceCollector)seq).getFirstItem() : null;
                            break;
                        }
                        default:
                            // Because this is an `XPathException`, the catch below records it as a
                            // validation failure instead of letting it escape the function.
                            throw new XPathException(
                                "Input to validation function must be a document, element, or attribute node", "XPTY0004");
                    }
                }
                catch (XPathException err)
                {
                    // If the handler already recorded failures, the exception is dropped.
                    // Otherwise its message becomes the only failure, and that entry carries no
                    // code, location or node.
                    if (errorList.Count == 0)
                    {
                        errorList.Add(new ValidationFailure(err.Message));
                    }
                }

                if (errorList.Count == 0)
                {
                    // The values are given positionally in the order of the `validateResult`
                    // shape: the validity flag, the typed node (null unless built), and no error
                    // list.
                    return new ShapedMap(
                        validateResult, new GroundedValue[] { BooleanValue.TRUE, resultNode, null });
                }

                else
                {
                    IList<Item> errorListResult = new List<Item>(errorList.Count);
                    // Each entry is cast to `ValidationFailure`. Only `message` is always present;
                    // other keys are added only when the value is not null or -1.
                    foreach (ValidationFailure invalidity in errorList)
                    {
                        StringMapBuilder err = new StringMapBuilder(10);
                        
                        if (invalidity.getErrorCodeQName() != null)
                        {
                            err.put(new Twine8("code"),
                                new QNameValue(invalidity.getErrorCodeQName(), BuiltInAtomicType.QNAME));
                        }
                        err.put(new Twine8("message"), new StringValue(invalidity.getMessage()));
                        if (invalidity.getSchemaPart() != -1)
                        {
                            err.put(new Twine8("specPart"), new Int64Value((long)invalidity.getSchemaPart()));
                        }
                        if (invalidity.getConstraintName() != null)
                        {
                            err.put(new Twine8("constraint"), new StringValue(invalidity.getConstraintName()));
                        }
                        if (invalidity.getConstraintClauseNumber() != null)
                        {
                            err.put(new Twine8("clause"),
                                new StringValue(invalidity.getConstraintClauseNumber()));
                        }

                        if (invalidity.getLineNumber() != -1)
                        {
                            err.put(new Twine8("line"), new Int64Value((long)invalidity.getLineNumber()));
                        }

                        if (invalidity.getColumnNumber() != -1)
                        {
                            err.put(new Twine8("column"),
                                new Int64Value((long)invalidity.getColumnNumber()));
                        }

                        if (invalidity.getSystemId() != null)
                        {
                            err.put(new Twine8("systemId"), new StringValue(invalidity.getSystemId()));
                        }

                        if (invalidity.getPublicId() != null)
                        {
                            err.put(new Twine8("publicId"), new StringValue(invalidity.getPublicId()));
                        }

                        if (invalidity.getInvalidNode() != null)
                        {
                            err.put(new Twine8("node"), invalidity.getInvalidNode());
                        }

                        if (invalidity.getPath() != null)
                        {
                            // The path uses namespace URIs, not prefixes, in its steps.
                            err.put(new Twine8("path"), new StringValue(invalidity.getPath().getPathUsingUris()));
                        }
                        errorListResult.Add(err.getCompletedMapConfidently());
                    }

                    // The sparse map gets FALSE, then the typed node only when one was built, and
                    // the error list only when `return-error-details` is true. Without that
                    // option, recorded failures are not returned.
                    return new SparseShapedMap(
                        validateResult, new GroundedValue[]
                            {
                                BooleanValue.FALSE,
                                (buildTree && resultNode != null) ? resultNode : null,
                                reportErrors ? SequenceExtent.makeSequenceExtent(errorListResult) : null
                                }
                        );
                }
            }), RETURN_TYPE);
        }
        
        /// <summary>
        /// Collects failures into a list shared with the calling lambda instead of reporting them;
        /// `startReporting` and `endReporting` do nothing.
        /// </summary>
        private class LocalInvalidityHandler : StandardInvalidityHandler
        {
            internal IList<Invalidity> errorList;
            internal IList<NodeInfo> currentErrorNode;

            public LocalInvalidityHandler(Configuration config, IList<NodeInfo> currentErrorNode,
                IList<Invalidity> errorList) : base(config)
            {

                
                this.errorList = errorList;
                this.currentErrorNode = currentErrorNode;
            }

            public override void startReporting(String systemId)
            {
                
            }

            public override void reportInvalidity(Invalidity failure) {
                // When the copy informee has recorded an element, that element becomes the
                // failure's locator, path and invalid node; otherwise the failure is stored
                // unchanged.
                if (currentErrorNode.Count != 0) {
                    ((ValidationFailure)failure).setSourceLocator(currentErrorNode[0]);
                    ((ValidationFailure)failure).setPath(AbsolutePath.pathToNode(currentErrorNode[0]));
                    ((ValidationFailure)failure).setInvalidNode(currentErrorNode[0]);
                }
                errorList.Add(failure);
            }
            
            public override Sequence endReporting() {
                // Returning null means the handler supplies no summary; the lambda reads
                // `errorList` directly.
                return null;
            }
        }
    }
}
