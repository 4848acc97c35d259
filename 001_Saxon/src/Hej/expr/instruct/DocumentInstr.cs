namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>xsl:document (and the temporary tree of a variable with content): constructs a document node holding the result of the content.</summary>
    public class DocumentInstr : ParentNodeConstructor
    {
        private readonly bool textOnly;

        public DocumentInstr(bool textOnly, Expression content) : base(content)
        {
            this.textOnly = textOnly;
        }

        public override string getExpressionName() => "doc";

        /// <summary>
        /// Flag "t" marks a text-only document. The type attribute is null when there is no schema
        /// type.
        /// </summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] { ("flags", textOnly ? "t" : ""), ("validation", getValidationAction().ToString()),
                ("type", getSchemaType()?.getEQName()) }, ("content", getContentExpression()));

        public override string getStreamerName() => "DocumentInstr";

        public override ItemType getItemType() => NodeKindType.DOCUMENT;

        public override void process(Outputter output, XPathContext context)
        {
            // The output is wrapped for validation before startDocument, so the wrapper sees every
            // event of the document. The content is then written between startDocument and
            // endDocument, which must stay paired.
            output = validating(output, this, getValidationAction(), getSchemaType(), null, getStaticBaseURIString());
            output.startDocument(ReceiverOption.NONE);
            getContentExpression().process(output, context);
            output.endDocument();
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // The content is copied with the same rebindings, so variable references inside it
            // point at the copies.
            DocumentInstr d = new DocumentInstr(textOnly, getContentExpression().copy(rebindings));
            copyPropertiesTo(d);
            return d;
        }
    }
}
