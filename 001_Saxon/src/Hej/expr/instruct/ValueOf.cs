namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>xsl:value-of (and xsl:text): constructs a text node whose value is the string value of the select expression.</summary>
    public class ValueOf : SimpleNodeConstructor
    {
        private readonly bool disableOutputEscaping;
        private readonly bool noNodeIfEmpty;

        /// <summary>A text node constructor; noNodeIfEmpty asks for no node at all when the value is empty.</summary>
        public ValueOf(Expression select, bool disable, bool noNodeIfEmpty) : base(select)
        {
            disableOutputEscaping = disable;
            this.noNodeIfEmpty = noNodeIfEmpty;
        }

        public override string getExpressionName() => "valueOf";

        /// <summary>
        /// Flags are "d" for disable-output-escaping and "e" for no node if empty: both give "de",
        /// neither gives "".
        /// </summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {("flags", (disableOutputEscaping ? "d" : "") + (noNodeIfEmpty ? "e" : ""))}, (null, getSelect()));

        public override string getStreamerName() => "SimpleNodeConstructor";

        public override int getNodeKind() => Type.TEXT;

        public bool isDisableOutputEscaping() => disableOutputEscaping;

        /// <summary>
        /// Zero-or-one only when an empty value may produce no node at all.
        /// </summary>
        protected internal override int computeCardinality() => noNodeIfEmpty ? StaticProperty.ALLOWS_ZERO_OR_ONE : StaticProperty.EXACTLY_ONE;

        public override void processValue(UnicodeString value, Outputter output, XPathContext context)
        {
            // With noNodeIfEmpty an empty value writes nothing, not an empty text node.
            if (noNodeIfEmpty && value.isEmpty())
            {
                return;
            }
            output.characters(value, getLocation(), disableOutputEscaping ? ReceiverOption.DISABLE_ESCAPING : ReceiverOption.NONE);
        }

        public override Item evaluateItem(XPathContext context)
        {
            Item text = base.evaluateItem(context);
            // Null stands for "no node"; iterate turns it into an empty sequence.
            return noNodeIfEmpty && text.getUnicodeStringValue().isEmpty() ? null : text;
        }

        public override om.SequenceIterator iterate(XPathContext context)
        {
            Item text = evaluateItem(context);
            return text == null ? tree.iter.EmptyIterator.INSTANCE : tree.iter.SingletonIterator.makeIterator(text);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ValueOf v = new ValueOf(getSelect().copy(rebindings), disableOutputEscaping, noNodeIfEmpty);
            ExpressionTool.copyLocationInfo(this, v);
            return v;
        }
    }
}
