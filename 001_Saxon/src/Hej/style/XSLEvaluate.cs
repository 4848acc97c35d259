namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// xsl:evaluate. This processor does not offer the dynamic evaluation feature (system-property
    /// xsl:supports-dynamic-evaluation is "no"): the instruction's attributes and content are
    /// checked, and evaluating it gives its xsl:fallback children, or else the dynamic error XTDE3175.
    /// </summary>
    public class XSLEvaluate : StyleElement
    {
        public override bool isInstruction() => true;

        protected internal override bool mayContainFallback() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "xpath": case "context-item": case "namespace-context": case "with-params":
                        makeExpression(att.getValue(), att);
                        break;
                    case "base-uri": case "schema-aware":
                        makeAttributeValueTemplate(att.getValue(), att);
                        break;
                    case "as":
                        try
                        {
                            makeSequenceType(att.getValue());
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
            if (getAttributeValue(NamespaceUri.NULL, "xpath") == null)
            {
                reportAbsence("xpath");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            foreach (NodeInfo child in children())
            {
                if (!(child is XSLWithParam || child is XSLFallback))
                {
                    compileError("Only xsl:with-param and xsl:fallback are allowed within xsl:evaluate", "XTSE0010");
                }
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            validationError = new XmlProcessingIncident("Dynamic evaluation (xsl:evaluate) is not available in this processor", "XTDE3175");
            return fallbackProcessing(exec, decl);
        }
    }
}
