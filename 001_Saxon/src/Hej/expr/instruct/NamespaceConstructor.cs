namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>xsl:namespace: constructs a namespace node binding a computed prefix (the node's name) to a URI (its value).</summary>
    public class NamespaceConstructor : SimpleNodeConstructor
    {
        private readonly Operand nameOp;

        public NamespaceConstructor(Expression name, Expression select) : base(select)
        {
            nameOp = new Operand(this, name, OperandRole.SINGLE_ATOMIC);
        }

        public Expression getNameExp() => nameOp.getChildExpression();

        public override string getExpressionName() => "namespace";

        public override string getStreamerName() => "SimpleNodeConstructor";

        public override int getNodeKind() => Type.NAMESPACE;

        public override IEnumerable<Operand> operands() => operandList(selectOp, nameOp);

        public override NodeName evaluateNodeName(XPathContext context)
        {
            string prefix = getNameExp().evaluateAsString(context).ToString().Trim();
            // The && binds tighter than the ||. So an empty prefix is allowed, and "xmlns" is
            // always rejected even though it is a valid NCName.
            if (prefix.Length != 0 && !NameChecker.isValidNCName(prefix) || prefix == "xmlns")
            {
                throw new XPathException("Namespace prefix " + Err.wrap(prefix) + " is invalid", "XTDE0920", getLocation());
            }
            // The prefix travels as the local part of a no-namespace name, and the other methods
            // read it back with getLocalPart.
            return new NoNamespaceName(prefix);
        }

        protected override UnicodeString checkContent(UnicodeString data, XPathContext context)
        {
            // The name expression is evaluated again here and again in processValue, once each
            // time.
            string prefix = evaluateNodeName(context).getLocalPart();
            string uri = data.ToString();
            if (uri.Length == 0)
            {
                throw new XPathException("A namespace node cannot have a zero-length string value", "XTDE0930", getLocation());
            }
            // The prefix "xml" and the XML namespace URI must appear together or not at all. No
            // prefix may be bound to the xmlns namespace URI.
            if ((prefix == "xml") != (uri == NamespaceUri.XML.ToString()) || uri == "http://www.w3.org/2000/xmlns/")
            {
                throw new XPathException("Namespace node binding " + Err.wrap(prefix) + " to " + Err.wrap(uri) + " is not allowed", "XTDE0925", getLocation());
            }
            return data;
        }

        public override void processValue(UnicodeString value, Outputter output, XPathContext context)
        {
            output.@namespace(evaluateNodeName(context).getLocalPart(), NamespaceUri.of(value.ToString()), ReceiverOption.NONE);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            NamespaceConstructor n = new NamespaceConstructor(getNameExp().copy(rebindings), getSelect().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }
    }
}
