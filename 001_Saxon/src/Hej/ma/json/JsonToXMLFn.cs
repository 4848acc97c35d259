namespace Saxon.Hej.ma.json
{
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;
    using System.Collections.Generic;

    /// <summary>
    /// fn:json-to-xml($json-text, $options?): a document holding the XML representation of the JSON text (see
    /// <see cref="JsonHandlerXML"/>). Options as parse-json, but duplicates defaults to retain (use-last is not
    /// allowed), and validate=true is FOJS0004, as this processor does not validate against schemas.
    /// </summary>
    public class JsonToXMLFn : ParseJsonFn
    {
        public static readonly ItemType RESULT_TYPE = AnyXNodeType.getInstance();

        public new static OptionsParameter makeOptionsParameter(int version)
        {
            OptionsParameter op = ParseJsonFn.makeOptionsParameter(version);
            op.addAllowedOption("duplicates", SequenceType.SINGLE_STRING, new StringValue("retain"));
            op.addAllowedOption("validate", SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
            return op;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item input = arguments[0].head();
            if (input == null)
            {
                return EmptySequence.INSTANCE;
            }
            IDictionary<string, GroundedValue> opts = options(arguments, context);
            if (((BooleanValue)opts["validate"].head()).getBooleanValue())
            {
                throw new XPathException("json-to-xml: validation requires a schema-aware processor", "FOJS0004");
            }
            JsonHandlerXML handler = new JsonHandlerXML(context);
            new JsonParser(input.getStringValue(), opts, handler, context, "retain", "use-first", "reject").parse();
            return handler.getResult();
        }
    }
}
