namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:source-document: the content is evaluated with the document read from href as the context item.</summary>
    public class XSLSourceDocument : StyleElement
    {
        private Expression href;
        private string useAccumulators;
        private bool streamable;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "href": href = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "streamable": streamable = processBooleanAttribute("streamable", att.getValue()); break;
                    case "use-accumulators": useAccumulators = att.getValue(); break;
                    case "validation": XSLElement.checkValidation(this, att.getValue()); break;
                    case "type": compileError("The type attribute requires a schema-aware processor", "XTSE1660"); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (href == null)
            {
                reportAbsence("href");
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Expression inst = getConfiguration().makeStreamInstruction(href, compileSequenceConstructor(exec, decl, false), streamable,
                getConfiguration().getParseOptions(), getPackageData(), allocateLocation(), makeRetainedStaticContext());
            if (useAccumulators != null && inst is SourceDocument sd)
            {
                sd.setUsedAccumulators(getAccumulators(useAccumulators));
            }
            return inst;
        }
    }
}
