/*
 * Compiles an XSD 1.1 assertion from a schema document into an Assertion whose XPath test is
 * applied to an element. prepareAttributes resolves the XPath default namespace and builds a
 * static context that declares $value and the schema's global parameters. It then compiles the
 * test; for a non-streamable assert element it uses CustomizedXPath, so the compiled test returns
 * failing nodes rather than a boolean. When saxon:streamable is true, the test is checked for
 * streamability, and its sweep is either stored on the assertion or a warning is given.
 * getAssertion returns null until prepareAttributes has run.
 */
using Saxon.Ejava.util;
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.config;
using Saxon.Eej.ee.trans;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema.sdoc
{


    /// <summary>
    /// XSD 1.1 assertion element appearing in the schema document, still in source form.
    /// </summary>

    public class XSDAssert : AnnotationParent
    {
        /*@Nullable*/
        private Assertion assertion;

        public XSDAssert()
        { }


        /// <summary>
        /// Register any attributes specific to this instruction
        /// </summary>

        protected internal override void prepareAttributes()
        {
            // Under XSD 1.0 the element is reported, but the remaining attribute processing still
            // runs.
            if (getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() == SchemaCompiler.LanguageVersion.XSD10)
            {
                error("The xs:assert element requires XSD 1.1 to be enabled");
            }

            AttributeMap atts = attributes();

            string[] permittedAtts = { "id", "test", "xpathDefaultNamespace" };
            allowAttributes(atts, permittedAtts);
            // Determine the default namespace for element names used in the XPath test expression

            string xpathDefaultNamespace = atts.getValue(NamespaceUri.NULL, "xpathDefaultNamespace");
            if (xpathDefaultNamespace == null)
            {
                xpathDefaultNamespace = getXSDSchemaElement().getXPathDefaultNamespace();
            }
            NamespaceUri xpdn;
            // Resolved the same way as in XSDAlternative: the default namespace of the empty
            // prefix, the schema's target namespace, no namespace, or the string taken as a URI.
            switch (xpathDefaultNamespace)
            {
                case "##defaultNamespace":
                    xpdn = getURIForPrefix("", true);
                    break;
                case NAMESPACE_TARGET:
                    xpdn = getXSDSchemaElement().getTargetNamespace();
                    break;
                case NAMESPACE_LOCAL:
                    xpdn = NamespaceUri.NULL;
                    break;
                default:
                    xpdn = NamespaceUri.of(xpathDefaultNamespace);
                    break;
            }

            bool streamable = false;
            // The streamable flag comes from an attribute in the Saxon namespace and is false when
            // that attribute is absent.
            string streamableAtt = atts.getValue(NamespaceUri.SAXON, "streamable");
            if (streamableAtt != null)
            {
                streamable = parseBooleanAttribute("streamable", streamableAtt);
            }


            // Get the @test attribute

            string testAtt = atts.getValue(NamespaceUri.NULL, "test");
            if (testAtt == null)
            {
                // A missing test is reported and replaced by the context item expression, so there
                // is still a test to compile.
                missingAttribute("test");
                testAtt = ".";
            }

            Configuration config = getConfiguration();
            SchemaElement.XPathStaticContext staticContext = new SchemaElement.XPathStaticContext(this);

            staticContext.setDefaultElementNamespace(xpdn);
            staticContext.setNamespaceResolver(makeNamespaceContext());
            staticContext.setBaseURI(getBaseURI());
            // The test is compiled for an element context item that has no parent.
            staticContext.setRequiredContextItemType(NodeKindType.ELEMENT);
            staticContext.setContextItemParentless(true);

            NodeInfo node = this;
            // Static errors are located at this element's test attribute.
            staticContext.setContainingLocation(new AttributeLocation(node, NamespaceUri.NULL.qName("test")));

            // The level comes from the configuration property and is overridden by 40 when the
            // any-xpath-version extension is allowed.
            int langLevel = config.getConfigurationProperty(Feature<int>.XPATH_VERSION_FOR_XSD);
            if (getXSDSchemaElement().getAllowedExtensions().Contains("any-xpath-version"))
            {
                langLevel = 40;
            }
            staticContext.setXPathLanguageLevel(langLevel);
            // $value, in no namespace, is declared for every test and passed to the Assertion
            // along with the parameters.
            XPathVariable var = staticContext.declareVariable(NamespaceUri.NULL, "value");

            IDictionary<StructuredQName, XPathVariable> declaredParams = new Dictionary<StructuredQName, XPathVariable>();
            foreach (GlobalParam gp in getXSDSchemaElement().getGlobalParams())
            {
                XPathVariable param = staticContext.declareVariable(gp.getVariableQName());
                // Each global parameter's body must be a Literal, because of this cast; its value
                // becomes the parameter's default.
                GroundedValue val = ((Literal)gp.getBody()).getGroundedValue();
                param.setDefaultValue(val);
                declaredParams.Put(gp.getVariableQName(), param);
            }

            XPathExpression test;
            // Only elements whose local name is assert, and only when streaming is not requested,
            // get the failing-node form; every other case is compiled as an ordinary expression.
            bool returnsFailingNodes = getLocalPart().Equals("assert") && !streamable;

            XPathEvaluator xPathEvaluator = returnsFailingNodes
                ? new CustomizedXPath(getConfiguration())
                : new XPathEvaluator(getConfiguration());
            try
            {
                xPathEvaluator.setStaticContext(staticContext);
                test = xPathEvaluator.createExpression(testAtt);
            }
            catch (XPathException err)
            {
                error(err.Message);
                try
                {
                    // After a compile error is reported, the test becomes false(); if even false()
                    // fails to compile, that is treated as an internal failure.
                    test = xPathEvaluator.createExpression("false()");
                }
                catch (XPathException err2)
                {
                    throw new AssertionError(err2.Message);
                }
            }

            assertion = new Assertion((EnterpriseConfiguration)getSchema().getConfiguration(), test, var, declaredParams, testAtt);
            assertion.setReturnsFailingNodes(returnsFailingNodes);
            assertion.setStaticContext(staticContext);

            // Get the message attribute for error diagnostics

            string message = atts.getValue(NamespaceUri.SAXON, "message");
            assertion.setMessage(message);


            // Check whether the assertion is streamable.
            if (streamable)
            {
                // This is a plain text search, so any test whose text contains $value is treated
                // as not streamable without further analysis.
                if (testAtt.Contains("$value"))
                {
                    warning("Assertion is not streamable because it refers to $value");
                }
                else
                {
                    // Streamability is judged for an element context item in striding posture.
                    ContextItemStaticInfoEE cisi = new ContextItemStaticInfoEE(NodeKindType.ELEMENT, false, Saxon.Eej.ee.stream.Posture.STRIDING);
                    IList<string> diagnostics = new List<string>();
                    Saxon.Eej.ee.stream.PostureAndSweep streamability = Saxon.Eej.ee.stream.Streamability.getStreamability(test.getInternalExpression(), cisi, diagnostics);
                    // A free-ranging sweep gives a warning that lists each diagnostic, and no
                    // sweep is stored; any other sweep is recorded on the assertion.
                    if (streamability.getSweep() == Saxon.Eej.ee.stream.Sweep.FREE_RANGING)
                    {
                        Saxon.Ejava.lang.StringBuilder m = new Saxon.Ejava.lang.StringBuilder("Assertion {")
                            .append(testAtt).append("} is not streamable. ");
                        foreach (string d in diagnostics)
                        {
                            m.append(d).append(". ");
                        }
                        warning(m.ToString());
                    }
                    else
                    {
                        assertion.setSweep(streamability.getSweep());
                    }
                }
            }

            processId();
        }

        /*@Nullable*/
        public Assertion getAssertion()
        {
            return assertion;
        }

        /// <summary>
        /// An XPathEvaluator subclass that post-processes the compiled expression
        /// and converts it into a form in which the result is a sequence of nodes that do not match the test, the
        /// result being an empty sequence if the assertion is passed.
        /// <para>The transformation applied is that if the expression is <c>every $x in A satisfies P</c>,
        /// then it is converted to <c>for $x in A return (if (P) then () else $x)</c>;
        /// if it is <c>empty(E)</c> where E selects nodes, it is converted to <c>E</c>;
        /// and if it takes neither form, it is converted to <c>.[not(X)]</c> where X is the original expression.</para>
        /// </summary>
        public class CustomizedXPath : XPathEvaluator
        {
            public CustomizedXPath(Configuration config) : base(config)
            {
            }

            protected internal override Expression postProcess(
                /*@NotNull*/ Expression exp,
                ExpressionVisitor visitor,
                ContextItemStaticInfo cit)
            {
                Expression test = exp;
                Operand letBody = null;
                // Steps through nested let expressions. letBody ends as the action operand of the
                // innermost one, so a rewritten body can be put back in place while the let
                // bindings are kept.
                while (test is LetExpression)
                {
                    letBody = ((LetExpression)test).getActionOp();
                    test = letBody.getChildExpression();
                }

                if (test is QuantifiedExpression && ((QuantifiedExpression)test).getOperator() == QuantifiedExpression.Qualifier.EVERY)
                {
                    QuantifiedExpression q = (QuantifiedExpression)test;
                    // Only a quantifier over nodes is rewritten; an every expression over atomic
                    // values falls through to the general not() form.
                    if (q.getSequence().getItemType() is NodeTest)
                    {
                        Operand sequenceOp = q.getSequenceOp();
                        Expression action = q.getActionOp().getChildExpression();
                        // The second condition is the literal true, so the Choose returns the
                        // empty sequence when P holds and the bound node otherwise.
                        Expression[] conditions = { action, Literal.makeLiteral(BooleanValue.TRUE) };
                        // The reference is first bound to the quantifier and then rebound below to
                        // the new for expression.
                        Expression[] actions = { Literal.makeEmptySequence(), new LocalVariableReference(q) };
                        Choose ch = new Choose(conditions, actions);
                        ForExpression f = new ForExpression();
                        f.setSequence(sequenceOp.getChildExpression());
                        f.setVariableQName(q.getVariableQName());
                        f.setAction(ch);
                        ExpressionTool.rebindVariableReferences(ch, q, f);
                        if (letBody != null)
                        {
                            letBody.setChildExpression(f);
                            // The outer expression is optimized, so the result keeps the let
                            // bindings around the new body.
                            return exp.optimize(visitor, cit);
                        }
                        else
                        {
                            // that's what optimize() for the LET/FOR expression will do anyway
                            return f.optimize(visitor, cit);
                        }
                    }
                }
                else if (test.isCallOn(typeof(Empty)))
                {
                    // Only a node-valued argument is unwrapped, so empty(E) becomes E, which
                    // yields no nodes when the assertion holds.
                    Operand arg = System.Linq.Enumerable.First(((SystemFunctionCall)test).operands());
                    if (arg.getChildExpression().getItemType() is NodeTest)
                    {
                        if (letBody != null)
                        {
                            letBody.setChildExpression(arg.getChildExpression());
                            return exp;
                        }
                        else
                        {
                            return arg.getChildExpression();
                        }
                    }
                }

                // The fallback wraps the whole original expression, let bindings included; the
                // filter yields the context element when the test is false and an empty sequence
                // otherwise.
                Expression cond = SystemFunction.makeCall("not", exp.getRetainedStaticContext(), exp);
                return new FilterExpression(new ContextItemExpression(), cond);
            }

        }
    }
}
