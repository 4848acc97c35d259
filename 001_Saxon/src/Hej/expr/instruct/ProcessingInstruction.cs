namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// xsl:processing-instruction: constructs a processing instruction whose name (an NCName other
    /// than "xml") is computed; leading spaces of the content are dropped and "?&gt;" is split.
    /// </summary>
    public class ProcessingInstruction : SimpleNodeConstructor
    {
        /// <summary>
        /// Holds the expression computing the name; the name is evaluated anew on each call of
        /// evaluateNodeName.
        /// </summary>
        private readonly Operand nameOp;

        public ProcessingInstruction(Expression name, Expression select) : base(select)
        {
            nameOp = new Operand(this, name, OperandRole.SINGLE_ATOMIC);
        }

        public Expression getNameExp() => nameOp.getChildExpression();

        public override string getExpressionName() => "procInst";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {}, ("name", getNameExp()), ("select", getSelect()));

        public override string getStreamerName() => "SimpleNodeConstructor";

        public override int getNodeKind() => Type.PROCESSING_INSTRUCTION;

        public override IEnumerable<Operand> operands() => operandList(selectOp, nameOp);

        public override NodeName evaluateNodeName(XPathContext context)
        {
            // The name is trimmed before it is checked, so " foo " is accepted as "foo".
            string name = getNameExp().evaluateAsString(context).ToString().Trim();
            if (!NameChecker.isValidNCName(name))
            {
                throw new XPathException("Processing instruction name " + Err.wrap(name) + " is not a valid NCName", "XTDE0890", getLocation());
            }
            // The check ignores case, so "XML" and "Xml" are rejected too; "xml-stylesheet" passes
            // since only the whole name is compared.
            if (name.Equals("xml", System.StringComparison.OrdinalIgnoreCase))
            {
                throw new XPathException("A processing instruction cannot be named 'xml'", "XTDE0890", getLocation());
            }
            return new NoNamespaceName(name);
        }

        protected override UnicodeString checkContent(UnicodeString data, XPathContext context)
        {
            string s = data.ToString();
            // Repeats until no "?>" is left, so the content can never close the instruction early:
            // "a?>b" becomes "a? >b".
            while (s.Contains("?>"))
            {
                s = s.Replace("?>", "? >");
            }
            // Only leading whitespace is dropped, after the split; trailing whitespace is kept.
            return StringView.of(s.TrimStart(' ', '\t', '\n', '\r'));
        }

        public override void processValue(UnicodeString value, Outputter output, XPathContext context)
        {
            output.processingInstruction(evaluateNodeName(context).getLocalPart(), value, getLocation(), ReceiverOption.NONE);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ProcessingInstruction p = new ProcessingInstruction(getNameExp().copy(rebindings), getSelect().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, p);
            return p;
        }
    }
}
