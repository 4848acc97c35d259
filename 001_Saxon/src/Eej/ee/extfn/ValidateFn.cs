/*
 * Implements saxon:validate, which validates a node against the schema imported into the static
 * context and returns a map with the entries valid, node and errors. The options map and the
 * parameter map are read into local settings and then folded into one ParseOptions. Element and
 * document nodes are copied through a schema validator into either a SequenceCollector, which
 * keeps a typed copy, or a Sink, which discards the output. Attributes are checked directly
 * against a simple type or a schema declaration. Validation does not stop at the first failure: a
 * LocalInvalidityHandler appends each failure to a shared list and tags it with the element most
 * recently recorded by the copy callback, and each collected failure then becomes one map in the
 * result's errors sequence.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;
using Saxon.Hej.om;
using Saxon.Hej.@event;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
    
namespace Saxon.Eej.ee.extfn
{
    
    public class ValidateFn : SystemFunction
    {

        /// <summary>
        /// Returns an empty sequence for an empty first argument; otherwise it returns a
        /// three-entry map. For example, a valid element with default options gives {valid: true(),
        /// node: the validated copy, errors: ()}.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {

        // Shared with LocalInvalidityHandler, so failures reported during copying and failures
        // found by the attribute checks below end up in the same list.
        IList<Invalidity> errors = new List<Invalidity>(5);
        bool buildTree = false;
        NodeInfo resultDoc = null;
        Configuration config = context.getConfiguration();
        SchemaType type = null;
        // Stays STRICT unless processContents is "lax".
        int mode = Validation.STRICT;
        bool expand = true;
        // A tree is built unless the options set buildTree to false(). buildTree itself becomes
        // true only when the option is given as true().
        bool buildTreeDefault = true;
        // Used both to resolve the 'type' option and to create the element, document and attribute
        // validators.
        Schema schema = getRetainedStaticContext().getImportedSchema();
        NodeInfo node = (NodeInfo)arguments[0].head();

        if (node == null)
        {
            return EmptySequence.INSTANCE;
        }

        if (arguments.Length >= 2)
        {
            MapItem options = (MapItem)arguments[1].head();
            // Option keys are looked up as strings, and a missing key yields null, which leaves
            // the default in place.
            Sequence buildTreeValue = options.get(new StringValue("buildTree"));
            Sequence typeValue;
            // A buildTree value of () is treated as absent.
            if (buildTreeValue != null && buildTreeValue.head() != null)
            {
                if (buildTreeValue is BooleanValue)
                {
                    buildTreeDefault = ((BooleanValue)buildTreeValue).getBooleanValue();
                    buildTree = buildTreeDefault;

                } else {
                    throw new XPathException("buildTree must be true() or false() or ()");

                }
            }
            // The QName must name a type in the imported schema; otherwise XPTY0004 is raised.
            typeValue = options.get(new StringValue("type"));
            if (typeValue != null)
            {
                if (typeValue is QNameValue)
                {
                    StructuredQName typee = ((QNameValue)typeValue).getStructuredQName();

                    type = schema.getSchemaType(typee);
                    if (type == null)
                    {
                        throw new XPathException("Unknown type " + typeValue, "XPTY0004");

                    }
                } else {
                    throw new XPathException(
                    "'type' option in second argument of saxon:validate() must be a QName", "XPTY0004");

                }
            }
            Sequence processContentsValue = options.get(new StringValue("processContents"));
            if (processContentsValue != null)
            {
                if (processContentsValue is StringValue)
                {
                    string contents = ((StringValue)processContentsValue).getStringValue();

                    // Only "strict" and "lax" are accepted. "strict" keeps the default mode, and
                    // any other string is an error.
                    switch (contents)
                    {

                        case "strict":
                            break;
                        case "lax":
                            mode = Validation.LAX;
                            break;
                        default:
                            throw new XPathException("processContents must be 'strict' or 'lax'");
                    }
                } else {

                    throw new XPathException(
                "'processContents' option in second argument of saxon:validate() must be a string", "XPTY0004");
                }
            }
            Sequence expandDefaultsValue = options.get(new StringValue("expandDefaults"));
            if (expandDefaultsValue != null)
            {
                if (expandDefaultsValue is BooleanValue)
                {
                    // false() turns off the expansion of attribute defaults during validation.
                    expand = ((BooleanValue)expandDefaultsValue).getBooleanValue();

                } else {
                    throw new XPathException("expandDefaults must be true() or false()");
                }
            }
        }

        ValidationParams parms = new ValidationParams();
        if (arguments.Length >= 3)
        {
            MapItem paramMap = (MapItem)arguments[2].head();
            // Each entry becomes a validation parameter. A string key is turned into a
            // no-namespace QName, so the key "max" names the parameter max.
            foreach (KeyValuePair pair in paramMap.keyValuePairs())
            {
                AtomicValue key = pair.key;
                QNameValue keyName;
                if (key is QNameValue)
                {
                    keyName = (QNameValue)key;

                }
                else if (key is StringValue)
                {
                    keyName =
                            new QNameValue("", NamespaceUri.NULL, key.getStringValue());

                } else {
                    throw new XPathException("key value in third argument to saxon:validate must be a string or QName");
                }
                MapUtils.Put(parms, keyName.getStructuredQName(), pair.value);
            }
        } else {
            parms = new ValidationParams();
        }

        // Continuing after errors makes the validator pass every invalidity to the handler rather
        // than stopping at the first one.
        ParseOptions options2 = new ParseOptions().
        withValidationParams(parms).
        withSchemaValidationMode(mode).
        withTopLevelType(type).
        withExpandAttributeDefaults(expand).
        withContinueAfterValidationErrors(true);

        // Holds at most one node: the source element most recently copied. The handler uses it to
        // locate failures.
        IList<NodeInfo> currentErrorNode = new List<NodeInfo>(1);
        PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
        pipe.setParseOptions(options2);
        pipe.setXPathContext(context);

        // Called for each element as node.copy proceeds, which keeps currentErrorNode pointing at
        // the element now being validated.
        pipe.setCopyInformee(element =>
        {
            currentErrorNode.Clear();
            currentErrorNode.Add(element);

            return null;

        });

        options2 = options2.withInvalidityHandler(new LocalInvalidityHandler(config, currentErrorNode, errors));
        int kind = node.getNodeKind();
        switch (kind)
        {
            case Type.ELEMENT:
                SequenceReceiver receiver;
                // The collector keeps the validated output; the Sink is used when no tree is
                // wanted, so only errors are gathered.
                if (buildTreeDefault)
                {
                    receiver = new SequenceCollector(pipe);

                    
                } else {
                    receiver = new Sink(pipe);

                }
                // Fixes the expected top-level element to the input node's own name.
                options2 = options2.withTopLevelElement(NameOfNode.makeName(node).getStructuredQName());
                Receiver validator = schema.getElementValidator(receiver, options2, Loc.NONE);
                validator.setPipelineConfiguration(receiver.getPipelineConfiguration());
                validator.setSystemId(node.getBaseURI());
                // Copying the node drives the validation: its events pass through the validator
                // and on into the receiver, and any failures reach the handler.
                node.copy(validator, CopyOptions.ALL_NAMESPACES, Loc.NONE);
                if (buildTreeDefault)
                {
                    // The collector's first item is the validated, typed copy of the element.
                    resultDoc = (NodeInfo)((SequenceCollector)receiver).getFirstItem();

                } else {
                    resultDoc = null;
                }
                break;

            case Type.ATTRIBUTE:
                // Begins as untypedAtomic and is replaced either by the requested simple type or
                // by the type that the schema's attribute declaration yields.
                SimpleType determinedType = BuiltInAtomicType.UNTYPED_ATOMIC;

                // When 'type' names a simple type, the string value is checked against it. A
                // mismatch is recorded as XTTE1540 rather than thrown, so the orphan built below
                // still carries the requested type.
                if (type is SimpleType)
                {
                    determinedType = (SimpleType)type;
                    ValidationFailure failure = determinedType.validateContent(node.getUnicodeStringValue(), DummyNamespaceResolver.INSTANCE,
                    context.getConfiguration().getConversionRules());
                    if (failure != null)
                    {
                        ValidationFailure vf =
                                new ValidationFailure("Attribute value " + Err.wrap(node.getUnicodeStringValue(), Err.VALUE) +
                                                              " does not match the required type " + type.getDescription() +
                                                              ". " + failure.getMessage());
                        vf.setErrorCode("XTTE1540");
                        vf.setSchemaType(type);
                        vf.setPath(AbsolutePath.pathToNode(node));
                        errors.Add(vf);
                    }
                } else if (mode == Validation.STRICT || mode == Validation.LAX)
                {
                    try
                    {

                        determinedType = schema.validateAttribute(NameOfNode.makeName(node).getStructuredQName(),
                        node.getUnicodeStringValue(),
                        mode);

                    } catch (ValidationException err)
                    {
                        ValidationFailure failure = err.getValidationFailure();
                        failure.setInvalidNode(node);
                        errors.Add(failure);
                    }

                } else
                {
                    resultDoc = node;
                    break;
                }

                if (buildTreeDefault)
                {
                    // Builds a parentless attribute that copies the name and value and carries the
                    // determined type annotation.
                    Orphan orphan = new Orphan(config);
                    orphan.setNodeKind(Type.ATTRIBUTE);
                    orphan.setNodeName(NameOfNode.makeName(node));
                    orphan.setStringValue(node.getUnicodeStringValue());
                    orphan.setTypeAnnotation(determinedType);

                    resultDoc = orphan;
                } else
                {

                    resultDoc = null;
                }
                break;
            default:
                // Document nodes follow the same path as elements, but through a document
                // validator. Any other node kind is rejected with XPTY0004.
                if(kind == Type.DOCUMENT)
                {
                    SequenceReceiver newReceiver;
                    if (buildTreeDefault)
                    {
                        SequenceCollector newCollector = new SequenceCollector(pipe);
                        newReceiver = newCollector;
                        
                    } else {
                        Sink newSink = new Sink(pipe);
                        newReceiver = newSink;
                        
                    }
                    Receiver newValidator = schema.getDocumentValidator(newReceiver, node.getBaseURI(), options2, null);
                    newValidator.setPipelineConfiguration(newReceiver.getPipelineConfiguration());
                    newValidator.setSystemId(node.getBaseURI());
                    node.copy(newValidator, CopyOptions.ALL_NAMESPACES, Loc.NONE);
                    if (buildTreeDefault)
                    {
                        resultDoc = (NodeInfo)((SequenceCollector)newReceiver).getFirstItem();

                    } else
                    {

                        resultDoc = null;
                    }
                } else
                {
                    throw new XPathException(
                    "Input to saxon:validate must be a document, element, or attribute node", "XPTY0004");

                }
                break;
        }

        // With no failures, the node entry holds the validated result. That result is absent when
        // no tree was built.
        if (errors.Count == 0)
        {
            return new ShapedMap(validateResult,
            new GroundedValue[] { BooleanValue.TRUE, resultDoc, EmptySequence.getInstance() });
            
        } else
        {
            IList<Item> errorList = new List<Item>(errors.Count);
            foreach (ValidationFailure err in errors)
            {
                StringMapBuilder sm = new StringMapBuilder(10);
                if (err.getErrorCodeQName() != null)
                {
                    sm.put(new Twine8("code"), new QNameValue(err.getErrorCodeQName(), BuiltInAtomicType.QNAME));

                }
                sm.put(new Twine8("message"), new StringValue(err.getMessage()));
                if (err.getSchemaPart() != -1)
                {
                    sm.put(new Twine8("specPart"), Int64Value.makeIntegerValue(err.getSchemaPart()));

                }
                if (err.getConstraintName() != null)
                {
                    sm.put(new Twine8("constraint"), new StringValue(err.getConstraintName()));

                }
                if (err.getConstraintClauseNumber() != null)
                {
                    sm.put(new Twine8("clause"), new StringValue(err.getConstraintClauseNumber()));

                }
                if (err.getLineNumber() != -1)
                {
                    sm.put(new Twine8("line"), Int64Value.makeIntegerValue(err.getLineNumber()));

                }
                if (err.getColumnNumber() != -1)
                {
                    sm.put(new Twine8("column"), Int64Value.makeIntegerValue(err.getColumnNumber()));

                }
                if (err.getSystemId() != null)
                {
                    sm.put(new Twine8("systemId"), new StringValue(err.getSystemId()));

                }
                if (err.getPublicId() != null)
                {
                    sm.put(new Twine8("publicId"), new StringValue(err.getPublicId()));

                }
                if (err.getInvalidNode() != null)
                {
                    sm.put(new Twine8("node"), err.getInvalidNode());
                }
                if (err.getPath() != null)
                {
                    sm.put(new Twine8("path"), new StringValue(err.getPath().getPathUsingUris()));

                }
                errorList.Add(sm.getCompletedMapConfidently());

            }
            // On failure, the node entry carries a result only when buildTree was set explicitly
            // to true().
            return new ShapedMap(validateResult,
            new GroundedValue[] { BooleanValue.FALSE,
                            buildTree ? resultDoc : EmptySequence.getInstance(),
                            SequenceExtent.makeSequenceExtent(errorList) });

        }
        

        }

        /// <summary>
        /// Fixes the key order valid, node, errors, which the value arrays passed to ShapedMap
        /// follow position by position.
        /// </summary>
        private static Shape validateResult = new Shape(new UnicodeString[] { new Twine8("valid"), new Twine8("node"), new Twine8("errors") });
    /// <summary>
    /// Collects invalidities into the caller's list instead of reporting them, adding the location
    /// of the element being copied.
    /// </summary>
    private class LocalInvalidityHandler : StandardInvalidityHandler
        {
            internal IList<NodeInfo> currentErrorNode;
            internal IList<Invalidity> errorList;

            public LocalInvalidityHandler(Configuration config, IList<NodeInfo> currentErrorNode, IList<Invalidity> errorList) : base(config)
            {
                this.errorList = errorList;
                this.currentErrorNode = currentErrorNode;
            }
            /// <summary>
            /// Does nothing, because no setup is needed before failures arrive.
            /// </summary>
            public override void startReporting(string systemId)
            {

            }

            /**
             * Report a validation failure
             *
             * @param failure information about the nature of the validation error
             */
            public override void reportInvalidity(Invalidity failure)
            {

                // Failures reported before any element has been copied keep their own location
                // details.
                if(currentErrorNode.Count > 0)
                {
                    ((ValidationFailure)failure).setSourceLocator(currentErrorNode[0]);
                    ((ValidationFailure)failure).setPath(AbsolutePath.pathToNode(currentErrorNode[0]));
                    ((ValidationFailure)failure).setInvalidNode(currentErrorNode[0]);

                }
                errorList.Add(failure);

            }

            /**
             * At the end of the validation episode, return an XdmValue representing the validation errors notified
             * to this ErrorReporter
             * <p>In the standard error reporter the value returned will be an empty sequence, because
             * all invalidities are notified immediately to the error listener.</p>
             */

            public override Sequence endReporting()
            {
                // Returns null, because the collected failures are read from the shared list, not
                // from this method.
                return null;

            }
        }
    }
}
