/*
 * Compiles an XSD 1.1 alternative element from a schema document into a TypeAlternative.
 * prepareAttributes resolves the XPath default namespace, compiles the optional test with the
 * schema's global parameters declared, and records any type named by the type attribute. validate
 * checks the child content and rejects an inline type next to a type attribute. postValidate then
 * points the alternative at the inline type, if there is one. The TypeAlternative is created in
 * prepareAttributes, so validate, postValidate and getTypeAlternative all rely on that having run
 * first.
 */
using Saxon.Ejava.util;
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema.sdoc
{


    /// <summary>
    /// XSD 1.1 element alternative element appearing in the schema document, still in source form.
    /// </summary>

    public class XSDAlternative : AnnotationParent
    {
        /*@Nullable*/
        private TypeAlternative alternative;

        public XSDAlternative()
        { }

        /// <summary>
        /// Register any attributes specific to this instruction
        /// </summary>

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permittedAtts = { "id", "test", "type", "xpathDefaultNamespace" };
            allowAttributes(atts, permittedAtts);


            // Determine the default namespace for element names used in the XPath test expression

            string xpathDefaultNamespace = atts.getValue(NamespaceUri.NULL, "xpathDefaultNamespace");
            // When the element has no xpathDefaultNamespace of its own, the value from the
            // enclosing schema element applies.
            if (xpathDefaultNamespace == null)
            {
                xpathDefaultNamespace = getXSDSchemaElement().getXPathDefaultNamespace();
            }
            NamespaceUri xpdn;
            // ##defaultNamespace takes the namespace bound to the empty prefix in scope, the
            // target-namespace token takes the schema's target namespace, and the local token
            // means no namespace; any other string is used as a namespace URI as written.
            if (xpathDefaultNamespace.Equals("##defaultNamespace"))
            {
                xpdn = getURIForPrefix("", true);
            }
            else if (xpathDefaultNamespace.Equals(NAMESPACE_TARGET))
            {
                xpdn = getXSDSchemaElement().getTargetNamespace();
            }
            else if (xpathDefaultNamespace.Equals(NAMESPACE_LOCAL))
            {
                xpdn = NamespaceUri.NULL;
            }
            else
            {
                xpdn = NamespaceUri.of(xpathDefaultNamespace);
            }

            // Get the @test attribute

            string testAtt = atts.getValue(NamespaceUri.NULL, "test");
            // test stays null when there is no test attribute; the TypeAlternative is still built,
            // with both the expression and its text null.
            XPathExpression test = null;

            // Filled only when a test is present. It maps each global parameter name to the
            // variable declared for it and is handed to the alternative below.
            IDictionary<StructuredQName, XPathVariable> declaredParams = new Dictionary<StructuredQName, XPathVariable>();
            if (testAtt != null)
            {
                SchemaElement.XPathStaticContext staticContext = new SchemaElement.XPathStaticContext(this);
                staticContext.setDefaultElementNamespace(xpdn);
                staticContext.setBaseURI(getBaseURI());
                // Language level 31 is chosen only when the schema allows the any-xpath-version
                // extension; otherwise 20 is used.
                staticContext.setXPathLanguageLevel(
                    getXSDSchemaElement().getAllowedExtensions().Contains("any-xpath-version") ? 31 : 20);

                // declare any global parameters that are in scope

                foreach (GlobalParam gp in getXSDSchemaElement().getGlobalParams())
                {
                    XPathVariable var = staticContext.declareVariable(gp.getVariableQName());
                    // Each global parameter's body must be a Literal, because of this cast; its
                    // grounded value becomes the variable's default, so the test can refer to the
                    // parameter by name.
                    GroundedValue val = ((Literal)gp.getBody()).getGroundedValue();
                    var.setDefaultValue(val);
                    declaredParams.Put(gp.getVariableQName(), var);
                }

                XPathEvaluator xPathEvaluator = new XPathEvaluator(getSchema().getConfiguration());
                try
                {
                    xPathEvaluator.setStaticContext(staticContext);
                    test = xPathEvaluator.createExpression(testAtt);
                }
                catch (XPathException err)
                {
                    // A test that fails to compile is reported and then replaced by false(), so
                    // that an alternative can still be built.
                    error(err.Message);
                    try
                    {
                        test = xPathEvaluator.createExpression("false()");
                    }
                    catch (XPathException) { }
                }
            }

            EnterpriseConfiguration config = (EnterpriseConfiguration)getSchema().getConfiguration();
            // The original test text is kept beside the compiled expression.
            alternative = new TypeAlternative(config, test, testAtt);
            alternative.setLocator(this);
            // The alternative is given the same namespace, base URI and parameter settings that
            // the static context used for compiling the test.
            alternative.setNamespaceContext(makeNamespaceContext());
            alternative.setDefaultElementNamespace(xpdn);
            alternative.setBaseURI(getBaseURI());
            alternative.setParameters(declaredParams);


            // Get the type attribute if present (at most one of @type, inline type definition)
            string typeName = atts.getValue(NamespaceUri.NULL, "type");
            if (typeName != null)
            {
                try
                {
                    // A type name that cannot be resolved raises SchemaException, which is
                    // reported as an error and leaves the type reference unset.
                    int fp = getFingerprint(typeName, 0);
                    // xs:NOTATION and xs:anyAtomicType both resolve to fingerprints, but neither
                    // may be used as an element's type.
                    if (fp == StandardNames.XS_NOTATION || fp == StandardNames.XS_ANY_ATOMIC_TYPE)
                    {
                        error("Type " + typeName + " cannot be used as an element type");
                    }
                    alternative.setTypeReference(new TypeReference(fp, config, this));
                }
                catch (SchemaException err)
                {
                    error(err.Message);
                }
            }

            processId();
        }

        /*@NotNull*/
        private static readonly int[] state0terms = { StandardNames.XSD_ANNOTATION, StandardNames.XSD_SIMPLE_TYPE,
            StandardNames.XSD_COMPLEX_TYPE };
        /*@NotNull*/
        private static readonly int[] state0targets = { 1, 2, 2 };
        /*@NotNull*/
        private static readonly int[] state1terms = { StandardNames.XSD_SIMPLE_TYPE, StandardNames.XSD_COMPLEX_TYPE };
        /*@NotNull*/
        private static readonly int[] state1targets = { 2, 2 };
        /*@NotNull*/
        private static readonly int[] state2terms = { };
        /*@NotNull*/
        private static readonly int[] state2targets = { };
        /*@NotNull*/ private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms };
        /*@NotNull*/ private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets };


        public override void validate(SchemaCompiler compiler)
        {
            // The tables allow at most one annotation, which must come first, followed by at most
            // one simpleType or complexType. State 0 moves to 1 on an annotation or to 2 on a
            // type, state 1 moves to 2 on a type, and state 2 accepts nothing more.
            checkContentModel(stateTerms, stateTargets, false);
            foreach (NodeInfo node in children())
            {
                int fp = node.getFingerprint();
                switch (fp)
                {
                    case StandardNames.XSD_COMPLEX_TYPE:
                        // The type reference comes from the type attribute at this point, so an
                        // inline type as well would give the alternative two types.
                        if (alternative.getTypeReference() != null)
                        {
                            mutuallyExclusiveElementAndAttribute("complexType", "type");
                        }
                        break;
                    case StandardNames.XSD_SIMPLE_TYPE:
                        if (alternative.getTypeReference() != null)
                        {
                            mutuallyExclusiveElementAndAttribute("simpleType", "type");
                        }
                        break;
                    default:
                        break;
                }

            }

        }

        protected internal override bool isFinalState(int state)
        {
            // Every state is final, so an alternative with no children, only an annotation, or one
            // type definition is complete.
            return state == 0 || state == 1 || state == 2;
        }

        /// <summary>
        /// Method to be supplied by subclasses: do additional checks that can only be done
        /// after the entire schema document has been read.
        /// </summary>

        public override void postValidate(SchemaCompiler compiler)
        {
            EnterpriseConfiguration config = (EnterpriseConfiguration)getConfiguration();


            foreach (NodeInfo node in children())
            {
                int fp = node.getFingerprint();
                switch (fp)
                {
                    case StandardNames.XSD_COMPLEX_TYPE:
                        {
                            UserDefinedType ct = ((XSDComplexType)node).getComplexType();
                            // The reference targets the inline type object directly. It replaces
                            // any reference set from the type attribute, a combination that
                            // validate has already reported.
                            TypeReference typeRef = new TypeReference(ct.getFingerprint(), config, node);
                            typeRef.setTarget(ct);
                            alternative.setTypeReference(typeRef);
                            // The parent must be an XSDElement, because of this cast; the
                            // anonymous type is recorded as contained in that element's
                            // declaration.
                            ct.setContainingDeclaration(((XSDElement)getParent()).getElementDeclaration().getComponentName(), true);
                        }
                        break;
                    case StandardNames.XSD_SIMPLE_TYPE:
                        {
                            UserDefinedType ct = ((XSDSimpleType)node).getSimpleTypeDefinition();
                            TypeReference typeRef = new TypeReference(ct.getFingerprint(), config, node);
                            typeRef.setTarget(ct);
                            alternative.setTypeReference(typeRef);
                            ct.setContainingDeclaration(((XSDElement)getParent()).getElementDeclaration().getComponentName(), true);
                        }
                        break;
                    default:
                        break;
                }
            }

        }

        /*@Nullable*/
        public TypeAlternative getTypeAlternative()
        {
            // Null until prepareAttributes has run.
            return alternative;
        }
    }
}
