namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>xsl:source-document: the content is evaluated with the document read from href as the context item.</summary>
    public class XSLSourceDocument : StyleElement
    {
        private Expression href;
        private string useAccumulators;
        private bool streamable;
        private string validationAtt, typeAtt;
        private int validation;
        private SchemaType schemaType;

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
                    // The string is read into a boolean here, and an invalid value goes through
                    // the processBooleanAttribute checks.
                    case "streamable": streamable = processBooleanAttribute("streamable", att.getValue()); break;
                    case "use-accumulators": useAccumulators = att.getValue(); break;
                    case "validation": validationAtt = att.getValue(); break;
                    case "type": typeAtt = att.getValue(); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            // Validation and type are resolved after the loop, because either attribute may come
            // first.
            validation = XSLElement.validationAction(this, validationAtt, typeAtt, out schemaType);
            // href is required. Its absence is reported only after every attribute has been seen.
            if (href == null)
            {
                reportAbsence("href");
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // With STRIP the configuration's parse options are used unchanged. Any other mode adds
            // the validation mode, the required top-level type and the package's imported schema.
            Expression inst = getConfiguration().makeStreamInstruction(href, compileSequenceConstructor(exec, decl, false), streamable,
                validation == Validation.STRIP ? getConfiguration().getParseOptions() : getConfiguration().getParseOptions().withSchemaValidationMode(validation)
                    .withTopLevelType(schemaType).withSchema(getPackageData().getImportedSchema()), getPackageData(), allocateLocation(), makeRetainedStaticContext());
            // Accumulators are attached only when the configuration returned a SourceDocument.
            // With any other instruction, use-accumulators has no effect here.
            if (useAccumulators != null && inst is SourceDocument sd)
            {
                sd.setUsedAccumulators(getAccumulators(useAccumulators));
            }
            return inst;
        }
    }
}
