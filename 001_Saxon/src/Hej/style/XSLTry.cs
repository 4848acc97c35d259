namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:try: the result of the select expression or content, or, if it raises a dynamic error, that of the first xsl:catch matching the error code.</summary>
    public class XSLTry : XSLSequence
    {
        public override void validate(ComponentDeclaration decl)
        {
            bool hasCatch = false;
            foreach (NodeInfo child in children())
            {
                if (child is XSLCatch)
                {
                    hasCatch = true;
                }
                else if (hasCatch && !(child is XSLFallback))
                {
                    compileError("xsl:catch elements must come last within xsl:try", "XTSE0010");
                }
                else if (getSelectExpression() != null && !(child is XSLFallback))
                {
                    compileError("An xsl:try with a select attribute may contain only xsl:catch and xsl:fallback", "XTSE3140");
                }
            }
            // Reported after the loop, so an xsl:try with no children at all also fails here.
            if (!hasCatch)
            {
                compileError("xsl:try must contain at least one xsl:catch", "XTSE0010");
            }
            setSelectExpression(typeCheck("select", getSelectExpression()));
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "rollback-output")
                {
                    processBooleanAttribute("rollback-output", att.getValue());
                }
                else if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "select")
                {
                    setSelectExpression(makeExpression(att.getValue(), att));
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // When a select expression is present it is the body; otherwise the content is
            // compiled as the body.
            TryCatch t = new TryCatch(getSelectExpression() ?? compileSequenceConstructor(exec, decl, false));
            foreach (NodeInfo child in children())
            {
                // Catches are added in document order, which is the order in which they are tried.
                if (child is XSLCatch c)
                {
                    t.addCatchExpression(c.getErrorTest(), c.compileCatch(exec, decl));
                }
            }
            return t;
        }
    }
}
