/*
 * Handles a saxon:param element inside a schema document. It checks that the element sits under
 * xs:appinfo and reads its name, as and select attributes. The select expression is evaluated
 * once, at this point, against the declared type, and the resulting sequence is stored as a
 * literal body of a global parameter on the enclosing schema element.
 */
using Saxon.Api;
using Saxon.Eej.ee.stream;
using Saxon.Ejava.util.function;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc;

public class SaxonParam : AnnotationParent {

    // Fingerprint of the xs:appinfo element name.
    private const int XsdAppinfoFingerprint = 581;

    protected internal override void prepareAttributes() {
        Configuration config = getConfiguration();

        var parent = (NodeImpl)getParent();
        if (parent == null || parent.getFingerprint() != XsdAppinfoFingerprint) {
            error("The saxon:param element is allowed only as a child of xs:appinfo");
        }

        AttributeMap atts = attributes();

        string[] legalAtts = ["as", "name", "select"];
        allowAttributes(atts, legalAtts);

        requireAttribute(atts, "name");

        string paramName = atts.getValue(NamespaceUri.NULL, "name");
        StructuredQName paramQName = makeQName(paramName);
        // Rejects the no-namespace name value, which is reserved; a prefixed name with the local
        // part value is still allowed.
        if (paramQName.hasURI(NamespaceUri.NULL) && paramQName.getLocalPart().Equals("value")) {
            error("The variable name $value is reserved for system use");
        }

        string asAtt = atts.getValue(NamespaceUri.NULL, "as");
        // With both attributes missing, the parameter has type item()* and the value of the empty
        // sequence.
        if (asAtt == null) {
            asAtt = "item()*"; // Default
        }

        string selectAtt = atts.getValue(NamespaceUri.NULL, "select");
        if (selectAtt == null) {
            selectAtt = "()"; // Default
        }

        // The select expression is compiled with the element's in-scope namespaces, its base URI
        // and XPath language level 31.
        var env = new XPathStaticContext(this);
        env.setNamespaceResolver(makeNamespaceContext());
        env.setBaseURI(getBaseURI());
        env.setXPathLanguageLevel(31);
        SequenceType requiredType = makeSequenceType(asAtt, env);
        GroundedValue value = EmptySequence.INSTANCE;
        try {
            Expression exp = ExpressionTool.make(
                    selectAtt, env, 0, Tokenizer.END_OF_INPUT, null);
            ExpressionVisitor visitor = ExpressionVisitor.make(env);
            ItemType cit = Type.ITEM_TYPE;
            // The expression is first type-checked with an optional context item of type item(),
            // then checked against the declared sequence type. The diagnostic names the parameter,
            // so type errors point at it.
            exp = exp.typeCheck(visitor, config.makeContextItemStaticInfo(cit, Optionality.OPTIONAL));
            exp = config.getTypeChecker(false).staticTypeCheck(
                    exp, requiredType, new Supplier<RoleDiagnostic>(() => new RoleDiagnostic(8, paramName, 0)), visitor);
            // Slots are allocated for any local variables in the expression, and a stack frame of
            // that size is opened on a clean context of a new Controller so that evaluation can
            // use them. The result is made into a grounded value.
            SlotManager map = config.makeSlotManager();
            ExpressionTool.allocateSlots(exp, map.getNumberOfVariables(), map);
            var controller = new Controller(config);
            XPathContext baseContext = controller.newXPathContext();
            baseContext = baseContext.newCleanContext();
            ((XPathContextMajor)baseContext).openStackFrame(map);
            value = SequenceTool.toGroundedValue(exp.iterate(baseContext));
        } catch (XPathException exception) {
            error(exception.Message);
        } catch (UncheckedXPathException exception) {
            error(exception.getXPathException().Message);
        }

        // The package data marks the parameter as belonging to schema-aware XML Schema processing
        // at the configuration's XSD version.
        var pd = new PackageData(getConfiguration());
        pd.setHostLanguage(Saxon.Api.HostLanguage.XML_SCHEMA, getConfiguration().getXsdVersion());
        pd.setSchemaAware(true);
        var gp = new GlobalParam();
        gp.setPackageData(pd);
        gp.setVariableQName(paramQName);
        gp.setRequiredType(requiredType);
        gp.setBody(Literal.makeLiteral(value));

        getXSDSchemaElement().addGlobalParam(gp);
    }

    /// <summary>
    /// If the type cannot be parsed, the error is reported and ANY_SEQUENCE is returned, so the
    /// caller always receives a type.
    /// </summary>
    public SequenceType makeSequenceType(string sequenceType, StaticContext env) {
        try {
            var parser = new XPathParser(env);
            return parser.parseSequenceType(sequenceType, env);
        } catch (XPathException e) {
            error(e.Message);
            return SequenceType.ANY_SEQUENCE;
        }
    }

    /// <summary>
    /// The prefix is resolved against every namespace in scope on this element. On failure the
    /// error is rethrown as a SchemaException with the code XTSE0020, and the FONS0004 and FOCA0002
    /// codes are replaced by their XTSE equivalents.
    /// </summary>
    public StructuredQName makeQName(string lexicalQName) {
        try {
            return StructuredQName.fromLexicalQName(lexicalQName, false, 2, getAllNamespaces());
        } catch (XPathException e) {
            throw new SchemaException(e.asStaticError()
                    .maybeWithErrorCode("XTSE0020")
                    .replacingErrorCode("FONS0004", "XTSE0280")
                    .replacingErrorCode("FOCA0002", "XTSE0020"));
        }
    }
}
