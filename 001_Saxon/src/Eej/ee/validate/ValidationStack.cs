using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.validate
{

    /// <summary>
    /// This class performs validation using a model appropriate to add the start of the document,
    /// then hands off control to a stack of ContentValidator objects, one per open element
    /// The class is used on the push pipeline.
    /// </summary>

    public class ValidationStack : ValidatingFilter
    {


        /// <summary>
        /// Refreshed from the validation context at each start tag, so a schema replaced on the
        /// context takes effect at the next element.
        /// </summary>
        private PreparedSchema schema;

        /// <summary>
        /// One validator per open element; an empty stack means the next start tag is the top-level
        /// element.
        /// </summary>
        private Stack<ContentValidator> stack = new Stack<ContentValidator>();

        /// <summary>
        /// Saved start-tag locations, kept in step with the validator stack so assertion failures
        /// found at the end tag can point to the start tag.
        /// </summary>
        private Stack<Location> locationStack = new Stack<Location>();

        private Receiver outputReceiver;

        private ContentValidator initialValidator = null;
        private IList<ValidationFailure> xsiValidationErrors;
        private int initialValidationMode;
        private SchemaType initialType;
        private bool isNilled = false;
        private NodeName topLevelElement = null;
        private AssertionTreeBuilder assertionBuilder;
        private WatchManager watchManager;

        private TinyBuilder builder = null;
        /// <summary>
        /// Depth of open elements below the element that started buffering; buffering ends when it
        /// returns to zero.
        /// </summary>
        private int builderDepth;

        private IDictionary<SchemaComponent, int> statistics = null;

        /// <summary>
        /// Create a ValidationStack
        /// </summary>
        /// <param name="vc">the validation context</param>
        /// <param name="next">the next receiver in the pipeline</param>
        /// <param name="initialValidationMode">constant chosen from Validation.LAX, Validation.DEFAULT,
        /// Validation.PRESERVE</param>
        /// <param name="initialType">schema type against which to validator the document node (null
        /// if no specific type is known)</param>

        public ValidationStack(ValidationContext vc, Receiver next,
                               int initialValidationMode, SchemaType initialType)
            : base(next)
        {
            outputReceiver = next;
            this.initialValidationMode = initialValidationMode;
            this.initialType = initialType;

            PipelineConfiguration pipe = next.getPipelineConfiguration();
            setPipelineConfiguration(pipe);
            setValidationContext(vc);
            schema = vc.getSchema();
            // Either component may be absent; each is used only on the assertion paths that need
            // it.
            assertionBuilder = (AssertionTreeBuilder) pipe.getComponent("com.weldelia.ee.validate.AssertionTreeBuilder");
            watchManager = (WatchManager) pipe.getComponent("com.weldelia.ee.stream.watch.WatchManager");
        }


        /// <summary>
        /// Set the pipeline configuration
        /// </summary>
        /// <param name="pipe">the pipeline configuration</param>

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            base.setPipelineConfiguration(pipe);
            // A temporary tree may be validated with no controller; a schema-aware one is created
            // because assertion evaluation needs a controller.
            if (pipe.getController() == null)
            {
                // required, for example, when validating a temporary tree
                Controller controller = new Controller(pipe.getConfiguration());
                controller.getExecutable().setSchemaAware(true);
                pipe.setController(controller);
            }
            // Statistics are switched on from the parse options, so the dictionary exists before
            // the first element arrives.
            if (pipe.getParseOptions().getValidationStatisticsRecipient() != null)
            {
                setKeepStatistics(true);
            }
        }

        /// <summary>
        ///	Set the name of the required top-level element
        /// </summary>
        /// <param name="name">the name of the required top-level element</param>

        public void setTopLevelElement(NodeName name)
        {
            topLevelElement = name;
        }

        /// <summary>
        /// Get the name of the required top-level element
        /// </summary>
        /// <returns>the name of the required top-level element, or null if there is none</returns>

        public NodeName getTopLevelElement()
        {
            return topLevelElement;
        }


        public override void setUnparsedEntity(string name, string uri, string publicId)
        {
            base.setUnparsedEntity(name, uri, publicId);
            // Unparsed entities are also given to the constraint checker, which needs them when
            // checking typed values that refer to entities.
            ConstraintChecker checker = getConstraintChecker();
            if (checker != null)
            {
                checker.setUnparsedEntity(name, uri, publicId);
            }
        }

        /// <summary>
        /// Indicate whether the element is to be validated as nilled
        /// </summary>
        /// <param name="nilled">true if the element is nilled</param>

        public void setIsNilled(bool nilled)
        {
            isNilled = nilled;
        }

        /// <summary>
        /// Set the list of validation errors arising from the xsi:type attribute.
        /// </summary>
        /// <param name="errors">A list which is to be populated with ValidationFailure
        /// instances corresponding to errors in resolving the xsi:type attribute</param>

        public void setXsiValidationErrors(IList<ValidationFailure> errors)
        {
            xsiValidationErrors = errors;
        }

        /// <summary>
        /// Notify the start of an element
        /// </summary>
        /// <param name="elemName">integer code representing the name of the element,
        /// The name must already be registered in the name pool.</param>
        /// <param name="typeCode">integer code identifying the type annotation</param>
        /// <param name="attributes">the attributes of this element. This parameter may not be null.</param>
        /// <param name="namespaces">the in-scope namespaces for this element. Should be set to emptyList if no
        /// namespace information is available</param>
        /// <param name="location">an object providing information about the module, line, and column where the node originated</param>
        /// <param name="properties">bit-significant properties</param>

        public override void startElement(NodeName elemName, SchemaType typeCode, AttributeMap attributes,
                                 NamespaceMap namespaces, Location location, int properties)
        {

            // The schema is read again from the context on every element rather than using the
            // copy taken by the constructor.
            schema = getValidationContext().getSchema();
            // Pushed before any validation step that can throw, so the location stack stays in
            // step with the end tag events.
            locationStack.Push(location.saveLocation());

            ContentValidator cv;
            SchemaType type = getValidationContext().getXSIType();
            if (isNilled)
            {
                properties |= ReceiverOption.NILLED_ELEMENT;
            }

            PipelineConfiguration pipe = getPipelineConfiguration();

            try
            {

                int valueFingerprint = elemName.obtainFingerprint(getNamePool());
                if (stack.Count == 0)
                {
                    // A preset initial validator is used for the top-level element unless an
                    // xsi:type overrides it.
                    if (initialValidator != null && type == null)
                    {
                        cv = initialValidator;
                    }
                    else
                    {
                        if (topLevelElement != null && !topLevelElement.Equals(elemName))
                        {
                            string a = Err.wrap(topLevelElement.getDisplayName(), Err.ELEMENT);
                            string sn = Err.wrap(elemName.getDisplayName(), Err.ELEMENT);
                            // When both names display alike (same local name, different
                            // namespace), expanded EQNames are used so the message shows the
                            // difference.
                            if (a.Equals(sn))
                            {
                                a = topLevelElement.getStructuredQName().getEQName();
                                sn = elemName.getStructuredQName().getEQName();
                            }
                            ValidationFailure err = new ValidationFailure("Top-level element name is " + sn +
                                    ", required name is " + a);
                            // A wrong root name is reported but does not stop validation; the
                            // element is still validated below.
                            reportValidationError(err, false, location);
                        }

                        Receiver next = getNextReceiver();
                        IList<ValidationFailure> errors = new List<ValidationFailure>(1);
                        if (type != null)
                        {
                            // With an xsi:type, a downstream validator of known kind is either
                            // replaced or retyped in place, after checking that the xsi:type is
                            // derived from its current type.
                            if (next is EmptyContentValidator || next is LaxValidator)
                            {
                                cv = ContentValidator.makeValidatorForType(null, type, getValidationContext(), outputReceiver, errors);
                            }
                            else if (next is SimpleContentValidator)
                            {
                                SchemaType builtInType = ((SimpleContentValidator)next).getSchemaType();
                                try
                                {
                                    getConfiguration().checkTypeDerivationIsOK(type, builtInType, 0);
                                }
                                catch (SchemaException e)
                                {
                                    // A failed derivation check is rethrown as an XPathException,
                                    // so it is not handled by the ValidationException handler
                                    // below.
                                    throw new XPathException(e);
                                }
                                ((SimpleContentValidator)next).setSchemaType(type);
                                cv = (ContentValidator)getNextReceiver();
                            }
                            else if (next is ComplexContentValidator)
                            {
                                SchemaType builtInType = ((ComplexContentValidator)next).getSchemaType();
                                try
                                {
                                    getConfiguration().checkTypeDerivationIsOK(type, builtInType, 0);
                                }
                                catch (SchemaException e)
                                {
                                    throw new XPathException(e);
                                }

                                // A complex validator must be given the compiled form of the type;
                                // this cast assumes the xsi:type is a user-defined complex type.
                                CompiledComplexType ctype = schema.getCompiledComplexType((UserComplexType)type);

                                ((ComplexContentValidator)next).setSchemaType(ctype);
                                cv = (ContentValidator)getNextReceiver();
                            }
                            else
                            {
                                cv = ContentValidator.makeValidator(
                                        (ElementDecl)schema.getElementDecl(valueFingerprint),
                                        elemName.getStructuredQName(),
                                        location,
                                        getValidationContext(),
                                        type,
                                        initialValidationMode,
                                        pipe,
                                        outputReceiver,
                                        errors);
                            }
                        }
                        else
                        {
                            // top-level type not supplied externally, but xsi:type may be present on the source element

                            if (next is ContentValidator)
                            {
                                cv = (ContentValidator)getNextReceiver();
                            }
                            else if (initialType != null)
                            {
                                cv = ContentValidator.makeValidatorForType(null, initialType,
                                                                              getValidationContext(), outputReceiver,
                                                                              errors);
                            }
                            else
                            {
                                ElementDecl elemDecl = (ElementDecl)schema.getElementDecl(valueFingerprint);
                                cv = ContentValidator.makeValidator(
                                        elemDecl,
                                        elemName.getStructuredQName(),
                                        location,
                                        getValidationContext(),
                                        type,
                                        initialValidationMode,
                                        pipe,
                                        outputReceiver,
                                        errors);

                                // Non-nillable elements carrying xsi:nil are recorded with the xsi
                                // errors so that they are reported together with them below.
                                if (elemDecl != null && !elemDecl.isNillable() && attributes.get(NamespaceUri.SCHEMA_INSTANCE, "nil") != null)
                                {
                                    // test validity/compound/schLocOpt002Error
                                    ValidationFailure error = new ValidationFailure("The element is not nillable, so xsi:nil must not be present");
                                    error.setConstraintReference(1, "cvc-elt", "3.1");
                                    xsiValidationErrors.Add(error);
                                }
                            }
                        }
                        // Only the first error from creating the validator is reported, and the
                        // element is then validated laxly so processing can continue.
                        if (errors.Count != 0)
                        {
                            reportValidationError(errors[0], false, location);
                            cv = new LaxValidator(getNextReceiver());
                        }
                        cv.setValidationContext(getValidationContext());
                    }

                    // optimize lax processing. Calling getSchemaType for each element has a significant cost
                    SchemaType piaType = cv.getAnnotation();
                    cv.setConstraintChecker(getConstraintChecker());
                    cv.setNamespaceResolver(namespaces);
                    cv.setNilled(isNilled);

                    // Errors from resolving xsi:type are not reported when the element is skipped,
                    // because there is no instance type to validate against.
                    if (!(cv is SkipValidator) && xsiValidationErrors.Count != 0)
                    {   // testValidity/combined/schLocErr009 - don't try to validate non-existent instance
                        foreach (var error in xsiValidationErrors)
                        {
                            reportValidationError(error, false, location);
                        }
                    }

                    SchemaType st = cv.getSchemaType();

                    IList<NamespaceBinding> nslist = new List<NamespaceBinding>();

                    // Attribute validation may need extra namespace bindings, for example for
                    // QName values; they are merged into the namespaces passed downstream.
                    AttributeMap attributesEx = cv.validateAttributes(attributes, nslist);
                    foreach (NamespaceBinding ns in nslist)
                    {
                        // add the namespace to the namespace list, unless it is already there
                        namespaces = namespaces.put(ns.getPrefix(), ns.getNamespaceUri());
                    }


                    // An ID type on the outermost element only produces a warning, because an ID
                    // needs an enclosing element to identify.
                    if (cv is SimpleContentValidator && st.isIdType())
                    {
                        pipe.getErrorReporter().report(
                            new XmlProcessingIncident("During validation, using an ID element at the outermost level has no effect",
                                "SXWN9048").asWarning());
                    }


                    ConstraintChecker checker = getConstraintChecker();
                    if (checker != null)
                    {
                        ElementDecl ed = cv.getElementDeclaration();
                        if (ed != null)
                        {
                            checker.setElementDeclaration(ed);
                        }
                    }

                    // The start tag must be forwarded before assertions are prepared, because
                    // streaming assertions attach watches to the current node.
                    outputReceiver.startElement(elemName, piaType, attributesEx, namespaces, location, properties);

                    if (st is UserComplexType && ((UserComplexType)st).hasAssertions())
                    {
                        prepareForAssertions(elemName, st, attributesEx, namespaces, location, properties, pipe);
                    }

                    stack.Push(cv);
                }
                else
                {
                    // Nested elements are validated by the parent's content model, which supplies
                    // the validator for the child.
                    ContentValidator parent = stack.Peek();
                    parent.startElement(elemName, typeCode, attributes, namespaces, location, properties);

                    ContentValidator child = parent.getChildValidator();
                    child.setValidationContext(getValidationContext());
                    child.setUnderlyingReceiver(outputReceiver);
                    child.setNamespaceResolver(namespaces);

                    if (statistics != null)
                    {
                        incrementStatistics(child.getElementDeclaration());
                        incrementStatistics(child.getSchemaType());
                    }

                    // Following events go straight to the child validator until its end tag.
                    setUnderlyingReceiver(child);
                    stack.Push(child);

                    if (!(child is SkipValidator) && xsiValidationErrors.Count != 0)
                    {   // testvalidity/combined/schLocErr009 - don't try to validate non-existent instance
                        foreach (var error in xsiValidationErrors)
                        {
                            reportValidationError(error, false, location);
                        }
                    }

                    SchemaType st = child.getSchemaType();

                    if (st is UserComplexType && ((UserComplexType)st).hasAssertions())
                    {
                        // go into buffering mode to evaluate the assertions
                        IList<NamespaceBinding> nslist = new List<NamespaceBinding>();

                        // Attributes are validated again here only so that the buffered assertion
                        // tree gets typed attributes and the extra namespaces.
                        var atts = child.validateAttributes(attributes, nslist);
                        foreach (NamespaceBinding ns in nslist)
                        {
                            // add the namespace to the namespace list, unless it is already there
                            namespaces = namespaces.put(ns.getPrefix(), ns.getNamespaceUri());
                        }

                        prepareForAssertions(elemName, st, atts, namespaces, location, properties, pipe);
                    }


                }
                // A nested start tag while buffering increases the depth; the element that started
                // the buffer leaves it at zero.
                if (builder != null)
                {
                    builderDepth++;
                }

            }
            catch (ValidationException err)
            {
                // Errors from user code may not have been reported yet; they are reported here
                // with a comment requested.
                if (!err.hasBeenReported())
                {
                    // can happy if the ValidationException comes from user-written code in a RelaxNG exception
                    reportValidationError(err.getValidationFailure(), true, location);
                    err.setHasBeenReported(true);
                }
                // In recovery mode the exception is swallowed and the event stream carries on.
                if (!pipe.isRecoverFromValidationErrors())
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Prepare this element and ancestors for testing assertions against it
        /// </summary>
        /// <param name="elemName">the name of the element</param>
        /// <param name="type">the type of the element</param>
        /// <param name="validatedAttributes">the attributes of the element</param>
        /// <param name="namespaces">the namespaces in scope on the element</param>
        /// <param name="location">location information for the element</param>
        /// <param name="properties">other properties of the element</param>
        /// <param name="pipe">the Pipeline configuration</param>

        private void prepareForAssertions(NodeName elemName, SchemaType type, AttributeMap validatedAttributes,
                                          NamespaceMap namespaces, Location location, int properties,
                                          PipelineConfiguration pipe)
        {
            // Each assertion is handled according to its sweep: inspection needs only the start
            // tag, consuming is streamed, and any other sweep needs the whole subtree buffered.
            ISet<Assertion> assertions = ((UserComplexType)type).getAssertions();
            bool buffering = false;
            ElementImpl root = null;
            foreach (Assertion assertion in assertions)
            {
                if (assertion.getSweep() == Sweep.INSPECTION)
                {
                    // Inspection assertions are checked against a one-element tree that holds only
                    // the start tag and attributes, built once and shared by all such assertions.
                    if (root == null)
                    {
                        LinkedTreeBuilder tiny = new LinkedTreeBuilder(pipe, Durability.TEMPORARY);
                        tiny.open();
                        tiny.startElement(elemName,
                             Untyped.INSTANCE, validatedAttributes, namespaces, location, properties);
                        tiny.endElement();
                        tiny.close();
                        root = (ElementImpl)tiny.getCurrentRoot();
                    }

                    Controller controller = getValidationContext().getController();

                    // we could have used validationContext.getXPathContext() but for that
                    // to work reliably we need the input stream to be closed
                    XPathDynamicContext context =
                            assertion.getCondition().createDynamicContext(controller, root);

                    bool result;
                    try
                    {
                        result = assertion.getCondition().effectiveBooleanValue(context);
                    }
                    catch (XPathException e)
                    {
                        // A dynamic error while evaluating the assertion counts as the assertion
                        // being false.
                        result = false;
                    }

                    if (!result)
                    {
                        string message = "Element " + elemName + " does not satisfy assertion";
                        if (assertion.getMessage() != null)
                        {
                            message += ". " + assertion.getMessage();
                        }
                        else
                        {
                            message += " " + Whitespace.collapseWhitespace(
                                    StringView.of(assertion.getConditionText()).tidy());
                        }
                        ValidationFailure failure = new ValidationFailure(message);
                        failure.setLocator(location);
                        failure.setConstraintReference(1, "sec-cvc-assertion", "0");
                        reportValidationError(failure, true, location);

                    }
                }
                else if (assertion.getSweep() == Sweep.CONSUMING && builder == null)
                {
                    XPathContext dynamicContext = getValidationContext().getController().newXPathContext();
                    dynamicContext.setCurrentIterator(new ManualIterator(watchManager.getCurrentNode()));
                    Inversion inversion = Inversion.invertExpression(assertion.getCondition().getInternalExpression(), false);
                    ItemFeed sink = new AssertionResultHandler(this, assertion, elemName, dynamicContext);
                    sink.setPipelineConfiguration(pipe);
                    ItemFeed booleanFeed = new BooleanFnFeed.Positive(watchManager, null, sink, dynamicContext);
                    Trigger t = inversion.getWatch(watchManager, booleanFeed, dynamicContext);
                    watchManager.addWatch(t, true);
                    watchManager.restartElement(t);
                }
                else
                {
                    buffering = true;
                }
            }
            // Only the outermost element that needs an assertion opens a buffer; nested ones share
            // it and are tested at their own end tags.
            if (buffering && builder == null)
            {
                // go into buffering mode to evaluate the assertions
                builder = new TinyBuilder(pipe);
                builder.setStatistics(pipe.getConfiguration().getTreeStatistics().ASSERTION_TREE_STATISTICS);
                builder.setSystemId(location.getSystemId());
                builder.setBaseURI(location.getSystemId());
                builder.open();
                builder.startElement(elemName,
                         Untyped.INSTANCE, validatedAttributes, namespaces, location, properties);
                // Depth starts at zero because the start tag here comes after the depth increment
                // in startElement has already been skipped.
                builderDepth = 0;
                assertionBuilder.activate(builder);
            }
        }

        /// <summary>
        /// Set the initial validator. This is used in a system such as XQSuite, where validation
        /// of a temporary tree takes place in the context of other elements. The supplied validator
        /// typically enforces the constraints on a patternElement to iterate over multiple top-level
        /// elements.
        /// </summary>
        /// <param name="validator">the validator to be used for the first element validated</param>

        public void setInitialValidator(ContentValidator validator)
        {
            initialValidator = validator;
        }

        /// <summary>
        /// Notify character data. Adjacent chunks of character data will already have been combined
        /// </summary>

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            stack.Peek().characters(chars, locationId, properties);
        }

        /// <summary>
        /// Notify the end of an element
        /// </summary>

        public override void endElement()
        {

            // Pops are in the same order as the pushes in startElement, so the start-tag location
            // is paired with the right validator.
            Location location = locationStack.Pop();
            ContentValidator child = stack.Pop();

            // The child validator must see its end tag before any assertion is tested, so content
            // errors are reported first.
            child.endElement();


            if (builder != null)
            {
                builderDepth--;
                SchemaType st = child.getSchemaType();
                if (st is UserComplexType && ((UserComplexType)st).hasAssertions())
                {
                    NodeInfo root = builder.getLastCompletedElement();
                    // A nested element inside the buffer is tested through a virtual copy, so the
                    // assertion sees it as the root of its own tree.
                    if (builderDepth != 0)
                    {
                        root = VirtualCopy.makeVirtualCopy(root);
                    }

                    testAssertions(root, (UserComplexType)st, location);
                }
                // The buffer is kept until the element that opened it closes.
                if (builderDepth == 0)
                {
                    builder.close();
                    assertionBuilder.deactivate();
                    builder = null;
                }
            }

            if (stack.Count != 0)
            {

                setUnderlyingReceiver(stack.Peek());
            }
            else
            {
                // revert to default behaviour
                setUnderlyingReceiver(outputReceiver);
                // When the top-level element closes, the summary exception is thrown if errors
                // were counted and recovery is off.
                reportIfInvalid();
            }
        }

        /// <summary>
        /// Notify the end of the document
        /// </summary>

        public override void endDocument()
        {
            try
            {
                nextReceiver.endDocument();
                // The document end is passed on before the summary check, so downstream receivers
                // are closed even when validation has failed.
                reportIfInvalid();
                if (statistics != null)
                {
                    // Statistics are delivered only after the validity check passes; a summary
                    // exception prevents delivery.
                    getPipelineConfiguration().getParseOptions().getValidationStatisticsRecipient().notifyValidationStatistics(statistics);
                }
            }
            catch (Saxon.Api.SaxonApiException err)
            {
                throw XPathException.makeXPathException(err);
            }

        }

        /// <summary>
        /// Test any assertions that apply to an element that has been validated
        /// </summary>
        /// <param name="root">the element node to be validated</param>
        /// <param name="type">the complex type of the element</param>
        /// <param name="location">location information for diagnostics</param>

        private void testAssertions(NodeInfo root, UserComplexType type, Location location)
        {
            ISet<Assertion> assertions = type.getAssertions();
            AtomicSequence value = null;
            // For simple content the typed value is computed once and passed to every assertion;
            // the namespace resolver is only needed for namespace-sensitive types.
            if (type.isSimpleContent())
            {
                UnicodeString content = root.getUnicodeStringValue();
                SimpleType stype = type.getSimpleContentType();
                NamespaceResolver resolver = stype.isNamespaceSensitive() ? root.getAllNamespaces() : null;
                value = stype.getTypedValue(content, resolver, getConfiguration().getConversionRules());
            }

            foreach (Assertion assertion in assertions)
            {
                // Inspection assertions were already tested at the start tag and are skipped here.
                if (assertion.getSweep() != Sweep.INSPECTION)
                {
                    testAssertion(assertion, root, value, location);
                }
            }
        }

        private void testAssertion(Assertion assertion, NodeInfo root, AtomicSequence value,
                                   Location location)
        {
            IList<NodeInfo> offenders = assertion.testComplex(root, value, getValidationContext());
            if (offenders.Count != 0)
            {
                // assertion has failed
                string message = "Element " + root.getDisplayName() + " does not satisfy assertion";
                if (assertion.getMessage() != null)
                {
                    message += ". " + assertion.getMessage();
                }
                else
                {
                    message += " " + Whitespace.collapseWhitespace(
                            StringView.tidy(assertion.getConditionText()));
                }
                ValidationFailure failure = new ValidationFailure(message);
                failure.setLocator(location);
                failure.setConstraintReference(1, "sec-cvc-assertion", "0");
                foreach (NodeInfo offender in offenders)
                {
                    // The root is left out of the offending nodes, since the failure already
                    // refers to the element itself.
                    if (offender != root)
                    {
                        failure.addOffendingNode(offender);
                    }
                }
                reportValidationError(failure, true, location);
                // If recovery is requested, just continue; and the assertion error
                // will never be reported to the application.
            }
        }

        private void incrementStatistics(SchemaComponent component)
        {
            // A component's first use adds 1, and each later use adds 1 to its count.
            if (component != null)
            {
                MapUtils.Merge(statistics, component, 1, (x, y) => x + y);
            }
        }

        /// <summary>
        /// Require statistics of schema component usage to be maintained during skeleton construction.
        /// This should ideally be done by <code>ParseOptions</code>, but the code is in the wrong module.
        /// </summary>
        /// <param name="keep">true if statistics are to be maintained</param>

        public void setKeepStatistics(bool keep)
        {
            // Turning statistics off discards any counts gathered so far; turning them on starts
            // from empty.
            statistics = keep ? new Dictionary<SchemaComponent, int>() : null;
        }

        /// <summary>
        /// Get the recorded statistics of schema component usage
        /// </summary>
        /// <returns>a dictionary with <code>SchemaComponent</code> as the key, and the accumulated usage count as
        /// the value; or null if statistics were not requested</returns>

        public IDictionary<SchemaComponent, int> getCoverageStatistics()
        {
            return statistics;
        }

        /// <summary>
        /// A feed which accepts a single-item Boolean sequence as input and converts it into the validation
        /// errors to be reported if the Boolean is false
        /// </summary>

        private class AssertionResultHandler : SinkFeed
        {

            private ValidationStack validationStack;
            private Assertion assertion;
            private NodeName elementName;

            public AssertionResultHandler(ValidationStack validationStack, Assertion assertion, NodeName elementName, XPathContext context) : base(context)
            {
                this.validationStack = validationStack;
                this.assertion = assertion;
                this.elementName = elementName;
            }

            public override void append(Item item)
            {
                // Only a false Boolean produces a failure; other items are ignored.
                if (item is BooleanValue && !((BooleanValue)item).getBooleanValue())
                {
                    string message = "Element " + elementName + " does not satisfy assertion";
                    if (assertion.getMessage() != null)
                    {
                        message += ". " + assertion.getMessage();
                    }
                    else
                    {
                        message += " " + Whitespace.collapseWhitespace(
                                StringView.of(assertion.getConditionText()).tidy());
                    }
                    ValidationFailure failure = new ValidationFailure(message);
                    // The assertion itself serves as the location, since a streamed result may
                    // arrive after the element's own start tag is gone.
                    failure.setLocator(assertion);
                    failure.setConstraintReference(1, "sec-cvc-assertion", "0");
                    validationStack.reportValidationError(failure, true, assertion);
                }
            }


            public override bool handlesAppend()
            {
                return true;
            }


        }


    }

}
