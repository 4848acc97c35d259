namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.value;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>xsl:evaluate, compiled to the EvaluateInstr instruction, which compiles its XPath string at run time.</summary>
    public class XSLEvaluate : StyleElement
    {
        /// <summary>
        /// Keyed by attribute local name. Absent attributes have no entry, and compile passes null
        /// for them.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, Expression> exps = new System.Collections.Generic.Dictionary<string, Expression>();
        private SequenceType requiredType;

        public override bool isInstruction() => true;

        protected internal override bool mayContainFallback() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    // These four attributes are XPath expressions. base-uri and schema-aware are
                    // attribute value templates.
                    case "xpath": case "context-item": case "namespace-context": case "with-params":
                        exps[n.getLocalPart()] = makeExpression(att.getValue(), att);
                        break;
                    case "base-uri": case "schema-aware":
                        exps[n.getLocalPart()] = makeAttributeValueTemplate(att.getValue(), att);
                        break;
                    case "as":
                        try
                        {
                            requiredType = makeSequenceType(att.getValue());
                        }
                        catch (XPathException e)
                        {
                            compileErrorInAttribute(e, "as");
                        }
                        break;
                    default:
                        checkUnknownAttribute(n);
                        break;
                }
            }
            // Presence is tested on the raw attribute, not on exps.
            if (getAttributeValue(NamespaceUri.NULL, "xpath") == null)
            {
                reportAbsence("xpath");
            }
            if (getConfiguration().getBooleanProperty(lib.Feature<bool>.DISABLE_XSL_EVALUATE))
            {
                // This is not a static error. The stylesheet still compiles, and the error is
                // raised dynamically unless an xsl:fallback child is available.
                setValidationError(new XmlProcessingIncident("xsl:evaluate is disabled", "XTDE3175"), OnFailure.REPORT_DYNAMICALLY_UNLESS_FALLBACK_AVAILABLE);
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkChildren(child => child is XSLWithParam || child is XSLFallback, "Only xsl:with-param and xsl:fallback are allowed within xsl:evaluate");
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // Returns null for any attribute that was absent.
            Expression get(string name) => exps.TryGetValue(name, out Expression e) ? e : null;
            EvaluateInstr instr = new EvaluateInstr(get("xpath"), requiredType, get("context-item"), get("base-uri"), get("namespace-context"),
                get("with-params"), get("schema-aware"), getPrincipalStylesheetModule().getFunctionLibrary());
            // The xsl:with-param children are passed separately from the with-params expression.
            instr.setActualParameters(XSLWithParam.getWithParamInstructions(this, exec, decl, false));
            // The instruction keeps this element's static context.
            instr.setRetainedStaticContext(makeRetainedStaticContext());
            return instr;
        }
    }
}
