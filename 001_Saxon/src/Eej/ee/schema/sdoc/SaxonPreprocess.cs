using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Eej.config;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;

using Saxon.Hej.type;
using Saxon.Hej.sxpath;

namespace Saxon.Eej.ee.schema.sdoc;

/**
 * A Saxon:preprocess element in a schema document. This is an extension allowing schema components
 * to be normalized (or customized) in any way the user requires prior to compilation. It specifies
 * an action to be performed on the value of a property whose value is written in the form of an XPath
 * expression: typically the expression will either validate the value, or will transform it from whatever
 * users find convenient to the essential form required by the model. Examples might include parsing a
 * string like "0 to 100" into the corresponding XSD 1.1 assertion facet, or rewriting a simple type as
 * a complex type, or rearranging the particles of an "all" group into a sequence of nested "choice" groups,
 * or parsing a WSDL fault element to produce the target namespace for the fault.
 */
public class SaxonPreprocess : AnnotationParent
{
    private Assertion action;
    private Assertion reverseAction;

    /**
     * Constructor
     */
    public SaxonPreprocess()
    {
    }

    /**
     * Prepare the attributes of this schema component. This is a preliminary step to building the
     * schema component, in which information is collected about the component without looking at
     * other schema components.
     */
    protected internal override void prepareAttributes()
    {
        AttributeMap atts = attributes();
        string[] permittedAtts = ["action", "id", "reverse", "xpathDefaultNamespace"];
        allowAttributes(atts, permittedAtts);

        /*@Nullable*/
        string xpdn = atts.getValue(NamespaceUri.NULL, "xpathDefaultNamespace");
        // When the element has no xpathDefaultNamespace attribute, the value declared on the
        // enclosing xs:schema element applies instead.
        if (xpdn == null)
        {
            xpdn = getXSDSchemaElement().getXPathDefaultNamespace();
        }

        /*@Nullable*/
        NamespaceUri defaultNS;
        // The three special tokens are tested before the fallback, so any other string is taken
        // literally as a namespace URI.
        if (xpdn.Equals("##defaultNamespace"))
        {
            // "##defaultNamespace" selects whatever namespace is bound to the empty prefix at this
            // element.
            defaultNS = getURIForPrefix("", true);
        }
        else if (xpdn.Equals(NAMESPACE_TARGET))
        {
            defaultNS = getXSDSchemaElement().getTargetNamespace();
        }
        else if (xpdn.Equals(NAMESPACE_LOCAL))
        {
            defaultNS = NamespaceUri.NULL;
        }
        else
        {
            defaultNS = NamespaceUri.of(xpdn);
        }

        string actionDef = atts.getValue(NamespaceUri.NULL, "action");
        if (actionDef == null)
        {
            missingAttribute("action");
            // After reporting the missing attribute, "." is used so that parsing can continue and
            // an Assertion is still built.
            actionDef = ".";
        }

        // create an expression to implement the constraint

        var env = new XPathStaticContext(this);
        env.setDefaultElementNamespace(defaultNS);
        env.setNamespaceResolver(makeNamespaceContext());
        env.setBaseURI(getBaseURI());

        // The expression refers to the property value as $value; the same variable object is
        // shared by the action and the reverse action.
        XPathVariable var = env.declareVariable(NamespaceUri.NULL, "value");

        XPathExpression exp;
        XPathEvaluator xpe = new XPathEvaluator((EnterpriseConfiguration)getSchema().getConfiguration());
        try
        {
            xpe.setStaticContext(env);
            exp = xpe.createExpression(actionDef);
        } catch(XPathException err) {
            // The syntax error is reported, and a constant expression is substituted so that later
            // stages still find a non-null action.
            error(err.Message);
            try
            {
                exp = xpe.createExpression("'*error*'");
            } catch(XPathException e) {
                // The substitute expression is a plain string literal, so failing to compile it is
                // treated as an internal error rather than a schema error.
                throw new AssertionError(e.Message);
            }
        }

        // action is set on every path through this method, even when the attribute is absent or
        // invalid; reverseAction stays null unless "reverse" is present.
        action = new Assertion((EnterpriseConfiguration)getSchema().getConfiguration(), exp, var, null, actionDef);
        action.setStaticContext(env);

        // do the same for the reverse attribute if it is present
        actionDef = atts.getValue(NamespaceUri.NULL, "reverse");
        if (actionDef != null)
        {
            try
            {
                // Reuses the evaluator and static context prepared for "action", so both
                // expressions see the same namespaces and base URI.
                exp = xpe.createExpression(actionDef);
            } catch(XPathException err) {
                error(err.Message);
                try
                {
                    exp = xpe.createExpression("'*error*'");
                } catch(XPathException e) {
                    throw new AssertionError(e.Message);
                }
            }

            reverseAction = new Assertion((EnterpriseConfiguration)getSchema().getConfiguration(), exp, var, null, actionDef);
            reverseAction.setStaticContext(env);
        }

        // process other attributes

        processId();
    }
    /*@Nullable*/

    public Assertion getAction()
    {
        return action;
    }
    /*@Nullable*/

    public Assertion getReverseAction()
    {
        return reverseAction;
    }
}
