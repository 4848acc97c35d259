namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:analyze-string, compiled to the AnalyzeString instruction.</summary>
    public class XSLAnalyzeString : StyleElement
    {
        private Expression select, regex, flags;

        public override bool isInstruction() => true;

        protected internal override bool mayContainFallback() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "select": select = makeExpression(att.getValue(), att); break;
                    // Regex and flags are attribute value templates, so they may only be known at
                    // run time.
                    case "regex": regex = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "flags": flags = makeAttributeValueTemplate(att.getValue(), att); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (select == null)
            {
                reportAbsence("select");
            }
            if (regex == null)
            {
                reportAbsence("regex");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            bool any = false;
            foreach (NodeInfo child in children())
            {
                // XSLMatchingSubstring stands for both xsl:matching-substring and
                // xsl:non-matching-substring. Compile tells them apart by local name.
                any |= child is XSLMatchingSubstring;
                if (!(child is XSLMatchingSubstring || child is XSLFallback))
                {
                    compileError("Only xsl:matching-substring, xsl:non-matching-substring and xsl:fallback are allowed within xsl:analyze-string", "XTSE0010");
                }
            }
            // Having only xsl:fallback, or no children at all, is XTSE1130.
            if (!any)
            {
                compileError("xsl:analyze-string must contain xsl:matching-substring or xsl:non-matching-substring", "XTSE1130");
            }
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Expression matching = null, nonMatching = null;
            foreach (NodeInfo child in children())
            {
                if (child is XSLMatchingSubstring m)
                {
                    Expression body = m.compileSequenceConstructor(exec, decl, false);
                    // A later child of the same kind replaces the body taken from an earlier one.
                    if (m.getLocalPart() == "matching-substring")
                    {
                        matching = body;
                    }
                    else
                    {
                        nonMatching = body;
                    }
                }
            }
            // Select is wrapped in fn:string, so a single string is analyzed. Absent flags become
            // "". Either branch may be null when its child is absent.
            return new AnalyzeString(makeSystemCall(getConfiguration().getXPathFunctionSet(31), "string", select), regex, flags ?? new StringLiteral(""), matching, nonMatching);
        }
    }
}
