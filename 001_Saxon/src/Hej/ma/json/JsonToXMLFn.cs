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
    using System.IO;
    using System.Text;
    using Saxon.Hej.z;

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

        /// <summary>
        /// The text of a resource read as bytes: UTF-8 unless a byte order mark says UTF-16 (the mark is dropped);
        /// IOException if the bytes do not decode or hold a character not allowed in XML.
        /// </summary>
        public static StringValue decodeBinary(XPathContext context, byte[] bytes)
        {
            bool be = bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF, le = bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE;
            int bom = be || le ? 2 : bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF ? 3 : 0;
            Encoding encoding = be || le ? new UnicodeEncoding(be, false, true) : new UTF8Encoding(false, true);
            string text;
            try
            {
                text = encoding.GetString(bytes, bom, bytes.Length - bom);
            }
            catch (DecoderFallbackException e)
            {
                throw new IOException("Invalid " + encoding.WebName + " input: " + e.Message, e);
            }
            IntPredicateProxy valid = context.getConfiguration().getValidCharacterChecker();
            for (int i = 0; i < text.Length; i += char.IsSurrogatePair(text, i) ? 2 : 1)
            {
                if (!valid.test(char.ConvertToUtf32(text, i)))
                {
                    throw new IOException("Character x" + ((int)text[i]).ToString("X") + " is not allowed in XML");
                }
            }
            return new StringValue(text);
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
