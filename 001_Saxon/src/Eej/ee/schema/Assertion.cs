/*
 * Represents a schema assertion: a compiled XPath condition that is evaluated during validation,
 * either against a simple value (testSimple) or against an element or document node (testComplex).
 * Both test methods build a dynamic context from the condition and bind declared parameters when a
 * ValidationContext is available. They bind the value variable to the typed value, or to an empty
 * atomic array when none is given, and call setDocumentsAndCollections so that doc() and non-empty
 * collections fail. Evaluation errors are reported as warnings and counted as failures rather than
 * propagated. serialize, getComponentAsFunction and the non-validating path of testSimple read
 * staticContext, so setStaticContext must have been called before they run.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.schema {

    public class Assertion : SchemaStructure, SchemaComponent, SerializableSchemaComponent {

        /// <summary>
        /// Compiled test expression; its internal expression is also the sole basis of Equals and
        /// GetHashCode.
        /// </summary>
        private XPathExpression condition;
        /// <summary>
        /// Optional; when present it is bound to the typed value before each evaluation, and left
        /// unbound when null.
        /// </summary>
        private XPathVariable valueVariable;
        /// <summary>
        /// Parameter variables declared for the assertion, matched against the validation context's
        /// parameters by ValidationParams.setValidationParams.
        /// </summary>
        private IDictionary<StructuredQName, XPathVariable> declaredParams;
        /// <summary>
        /// Source text of the test, used by serialize, by the facet value and by the "test"
        /// property; evaluation uses condition, not this text.
        /// </summary>
        private string conditionText;
        private string message;
        private IndependentContext staticContext;
        /// <summary>
        /// When true, testComplex treats every item the condition returns as a failing node instead
        /// of taking its boolean value.
        /// </summary>
        private bool returnsFailingNodes;
        /// <summary>
        /// Defaults to FREE_RANGING, and serialize writes a sweep attribute only when it differs
        /// from that default.
        /// </summary>
        private Sweep sweep = Sweep.FREE_RANGING;

        /*@NotNull*/
        private static readonly StringValue SV_ASSERTION = new StringValue(Latin1.of("Assertion"));

        /**
         * Create an Assertion
         */

        public Assertion() { }

        /// <summary>
        /// Sets only the configuration, condition, variables and text; message, static context,
        /// sweep and the failing-nodes mode come from the setters.
        /// </summary>
        public Assertion(EnterpriseConfiguration config, XPathExpression condition,
            XPathVariable valueVariable,
            IDictionary<StructuredQName, XPathVariable> @params, string text)
        {
            setConfiguration(config);
            this.condition = condition;
            this.valueVariable = valueVariable;
            this.declaredParams = @params;
            this.conditionText = text;
        }

        public XPathExpression getCondition()
        {
            return condition;
        }

        public /*@Nullable*/ XPathVariable getValueVariable()
        {
            return valueVariable;
        }

        public string getConditionText()
        {
            return conditionText;
        }

        public void setMessage(string message)
        {
            this.message = message;
        }

        public /*@Nullable*/ string getMessage()
        {
            return message;
        }

        public void setSweep(Sweep sweep)
        {
            this.sweep = sweep;
        }

        public /*@NotNull*/ Sweep getSweep()
        {
            return sweep;
        }

        public void setReturnsFailingNodes(bool failingNodes)
        {
            returnsFailingNodes = failingNodes;
        }

        public void setStaticContext(IndependentContext staticContext)
        {
            this.staticContext = staticContext;
        }

        /*@NotNull*/
        public IndependentContext getStaticContext()
        {
            return staticContext;
        }

        /**
         * Test whether a simple (atomic) value conforms to this assertion
         *
         * @param value the value to be tested. For this method to be used, the value must be an atomic value
         *              or a list value.
         * @param rules the ConversionRules containing evaluation context information. The value is null if
         *              static comparison is being performed.
         * @return true if the value conforms to this constraint, false if not.
         */

        public bool testSimple(/*@Nullable*/ AtomicSequence value, ConversionRules rules)
        {
            Configuration config;
            Controller controller;
            ValidationParams validationParams;
            XPathDynamicContext ec;
            // A null rules also takes the else branch, because the is test is false for null; that
            // branch creates a context with no controller argument and takes the configuration
            // from the static context.
            if (rules is ValidationContext) {
                try {
                    controller = ((ValidationContext)rules).getController();
                    config = controller.getConfiguration();
                    validationParams = ((ValidationContext)rules).getValidationParams();
                    ec = getCondition().createDynamicContext(controller, null);
                    ValidationParams.setValidationParams(this.declaredParams, validationParams, ec);
                } catch (XPathException e) {
                    // Setup failures are not reported as warnings like evaluation errors; they are
                    // rethrown as IllegalStateException carrying only the message.
                    throw new IllegalStateException(e.Message);
                }
            } else {
                ec = getCondition().createDynamicContext();
                controller = ec.getXPathContextObject().getController();
                config = getStaticContext().getConfiguration();
            }

            // Runs after the context exists and before the variable is bound, so every evaluation
            // below sees the restricted resolvers.
            setDocumentsAndCollections(config, ec);
            try {
                if (getValueVariable() != null) {
                    // A null value is bound as an empty atomic array, so the condition sees an
                    // empty sequence rather than an unbound variable.
                    ec.setVariable(getValueVariable(), Objects.requireNonNullElse(value, AtomicArray.EMPTY_ATOMIC_ARRAY));
                }
                XPathExpression expression = getCondition();
                // Takes the effective boolean value of the whole result: an empty result gives
                // false, and a result starting with a node gives true.
                return ExpressionTool.effectiveBooleanValue(expression.iterate(ec));

            } catch (UncheckedXPathException ex) {
                // Both the wrapped and the direct form of a dynamic error become a warning on the
                // context's error reporter, and the value is treated as not conforming.
                ec.getErrorReporter().report(new XmlProcessingException(ex.getXPathException()).asWarning());
                return false;
            } catch (XPathException ex) {
                ec.getErrorReporter().report(new XmlProcessingException(ex).asWarning());
                return false;
            }

        }

        /***
         * Test whether a complex element conforms to this assertion.
         * @param contextItem the element or document node for evaluating the assertion
         * @param value       the typed value of the element for evaluating the assertion (may be null)
         * @param rules       the validation context
         * @return a list of nodes, empty if valid, otherwise the list of failing nodes
         */

        public IList<NodeInfo> testComplex(/*@Nullable*/ NodeInfo contextItem,
            /*@Nullable*/ AtomicSequence value,
            /*@NotNull*/ ValidationContext rules)
        {
            Configuration config;
            Controller controller;
            ValidationParams validationParams;
            XPathDynamicContext ec;
            // All setup, including binding the value variable, sits inside this try, so any
            // XPathException here becomes an IllegalStateException.
            try {
                controller = rules.getController();
                config = controller.getConfiguration();
                validationParams = rules.getValidationParams();
                // The context item may be null, in which case the condition runs without a context
                // node.
                ec = getCondition().createDynamicContext(controller, contextItem);
                ValidationParams.setValidationParams(this.declaredParams, validationParams, ec);
                if (getValueVariable() != null) {
                    ec.setVariable(getValueVariable(), Objects.requireNonNullElse(value, AtomicArray.EMPTY_ATOMIC_ARRAY));
                }
            } catch (XPathException err) {
                throw new IllegalStateException(err.Message);
            }
            setDocumentsAndCollections(config, ec);

            IList<NodeInfo> result = new List<NodeInfo>();

            try {
                // Each result item is cast to NodeInfo and collected, and the list is returned as
                // is, so an empty result means the element is valid.
                if (returnsFailingNodes) {
                    SequenceTool.supply(getCondition().iterate(ec),
                        item => result.Add(((NodeInfo)item)));
                    return result;
                } else {
                    // Boolean mode: if the condition is false, the list holds just contextItem; if
                    // it is true, the list stays empty.
                    if (!getCondition().effectiveBooleanValue(ec)) {
                        result.Add(contextItem);
                    }
                }
            } catch (UncheckedXPathException ex) {
                // On an error, contextItem is appended as the failing node. In failing-nodes mode,
                // nodes added before the error stay in front of it, and a null contextItem gives a
                // null entry.
                ec.getErrorReporter().report(new XmlProcessingException(ex.getXPathException()).asWarning());
                result.Add(contextItem);
            } catch (XPathException ex) {
                ec.getErrorReporter().report(new XmlProcessingException(ex).asWarning());
                result.Add(contextItem);
            }

            return result;
        }

        /// <summary>
        /// Shared by both test methods. Every resource request through the new resolver throws
        /// FODC0002, and only the empty collection URI can be resolved.
        /// </summary>
        public static void setDocumentsAndCollections(/*@NotNull*/ Configuration config,
            /*@NotNull*/ XPathDynamicContext context)
        {
            context.setResourceResolver(new ResourceResolverDelegate(request => throw new UncheckedXPathException(
                new XPathException("Use of doc() function within an assertion is not allowed", "FODC0002"))));

            // The default is set on the controller reached through the context rather than on the
            // context itself, so a request for the default collection yields the empty collection.
            context.getXPathContextObject().getController().setDefaultCollection(CollectionFn.EMPTY_COLLECTION_URI);
            context.setCollectionFinder((context1, collectionURI) => {
                if (collectionURI.Equals(CollectionFn.EMPTY_COLLECTION_URI)) {
                    return CollectionFn.EMPTY_COLLECTION;
                }
                // Any collection URI other than the empty one fails with this error.
                throw new XPathException("No collections are available when processing assertions");
            });

        }


        /**
         * Get a hash code to support equals()
         *
         * @return a hash code
         */
        public override int GetHashCode() {
            // Hashes the same internal expression that Equals compares.
            return condition.getInternalExpression().GetHashCode();
        }

        /**
         * Test whether this object equals another
         *
         * @param other the object to compare with
         * @return true if the two objects are equivalent
         */
        public override bool Equals(object other) {
            // Message, text, sweep, static context and the failing-nodes flag are ignored, so two
            // assertions with equal compiled conditions but different messages compare equal.
            return other is Assertion
                   && condition.getInternalExpression()
                       .isEqual(((Assertion)other).condition.getInternalExpression());
        }

        /**
        * Serialize the assertion as an XML element
        * @param serializer the serializer used to write the XML
        */
        public void serialize(SchemaModelSerializer serializer)
        {
            // Writes the namespace context, test text, default element namespace and base URI; the
            // message and failing-nodes flag are not written.
            serializer.startElement("assertion");
            serializer.emitNamespaceContext(staticContext.getNamespaceResolver());
            serializer.emitAttribute("test", getConditionText());
            serializer.emitAttribute("defaultNamespace", staticContext.getDefaultElementNamespace().ToString());
            serializer.emitAttribute("xml:base", staticContext.getStaticBaseURI());
            if (sweep != Sweep.FREE_RANGING) {
                serializer.emitAttribute("sweep", sweep.ToString());
            }
            serializer.endElement();
        }

        /*@NotNull*/
        public override FunctionItem getComponentAsFunction()
        {
            // Captured for the lambda; "class", "implementation" and "test" are recognised, and
            // any other property name yields an empty sequence.
            Assertion thisAssertion = this;
            return accessorFunction(arg => {
                string property = arg.head().getStringValue();
                return property switch
                {
                    "class" => SV_ASSERTION,
                    "implementation" => new ObjectValue<Assertion>(thisAssertion),
                    "test" => makeXPathExpressionPropertyRecord(conditionText,
                        staticContext.getNamespaceResolver(),
                        staticContext.getStaticBaseURI()),
                    _ => EmptySequence.INSTANCE
                };
            });
        }

    }
}
