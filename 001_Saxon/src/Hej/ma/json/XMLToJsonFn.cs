namespace Saxon.Hej.ma.json
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:xml-to-json($input, $options?): the JSON text for a node in the XML representation of JSON (see <see cref="JsonReceiver"/>); option indent.</summary>
    public class XMLToJsonFn : SystemFunction
    {
        public static OptionsParameter makeOptionsParameter(int version)
        {
            OptionsParameter op = new OptionsParameter(version);
            op.addAllowedOption("indent", SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
            return op;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            if (node == null)
            {
                // An empty input gives an empty result.
                return EmptySequence.INSTANCE;
            }
            if (node.getNodeKind() != Type.ELEMENT && node.getNodeKind() != Type.DOCUMENT)
            {
                // Attribute, text and other node kinds are FOJS0006 before any output.
                throw new XPathException("xml-to-json: the input must be an element or document node", "FOJS0006", context);
            }
            MapItem options = arguments.Length > 1 ? (MapItem)arguments[1].head() : null;
            UnicodeBuilder result = new UnicodeBuilder();
            JsonReceiver receiver = new JsonReceiver(context.getController().makePipelineConfiguration(), context, result);
            // Options are checked by 3.1 rules; indent defaults to false.
            receiver.setIndenting(((BooleanValue)getDetails().optionDetails.processSuppliedOptions(options, context, 31)["indent"].head()).getBooleanValue());
            // open, copy and close must stay in this order. close rejects input with no JSON
            // element and only then fills result.
            receiver.open();
            node.copy(receiver, 0, Loc.NONE);
            receiver.close();
            return StringValue.makeStringValue(result.toUnicodeString());
        }

        public override string getStreamerName() => "XmlToJsonFn";
    }
}
