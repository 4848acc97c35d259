namespace Saxon.Hej.ma.json
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>fn:parse-json($json-text, $options?): the map, array or atomic value the JSON text represents (see <see cref="JsonParser"/>).</summary>
    public class ParseJsonFn : SystemFunction
    {
        /// <summary>The type of the fallback option: function(xs:string) as xs:string.</summary>
        public static readonly SequenceType FALLBACK_TYPE =
            SequenceType.one(new SpecificFunctionType(new[] { SequenceType.SINGLE_STRING, SequenceType.SINGLE_STRING }));

        /// <summary>The options of parse-json and json-doc: liberal, duplicates, escape, fallback.</summary>
        public static OptionsParameter makeOptionsParameter(int version)
        {
            OptionsParameter op = new OptionsParameter(version);
            op.addAllowedOption("liberal", SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
            op.addAllowedOption("duplicates", SequenceType.SINGLE_STRING, new StringValue("use-first"));
            op.addAllowedOption("escape", SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
            op.addAllowedOption("fallback", FALLBACK_TYPE);
            return op;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item input = arguments[0].head();
            return input == null ? EmptySequence.INSTANCE : parse(input.getUnicodeStringValue(), options(arguments, context), context) ?? (Sequence)EmptySequence.INSTANCE;
        }

        /// <summary>The options map (argument 1, when there is one) checked against this function's option details.</summary>
        protected IDictionary<string, GroundedValue> options(Sequence[] arguments, XPathContext context) =>
            getDetails().optionDetails.processSuppliedOptions(arguments.Length > 1 ? (MapItem)arguments[1].head() : null, context, 31);

        /// <summary>The value of JSON text under the given options (absent ones take their defaults); null for JSON null.</summary>
        public static Item parse(UnicodeString input, IDictionary<string, GroundedValue> options, XPathContext context)
        {
            JsonHandlerMap handler = new JsonHandlerMap();
            new JsonParser(input.ToString(), options, handler, context, "use-first", "use-last", "reject").parse();
            return handler.getResult();
        }
    }
}
