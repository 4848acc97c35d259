using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.ma.map;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4.csv
{
    /// <summary>
    /// Implements the XPath 4.0 f:parse-csv() function
    /// </summary>
    public class ParseCsv : CsvFunction
    {
        /// <summary>
        /// Built once when the class loads and shared by all calls.
        /// </summary>
        public static OptionsParameter OPTION_DETAILS = extendedOptions();

        /**
         * The provisional result type of the function (the form defined in the early drafts of XSLT 4.0)
         */

        public static ItemType RESULT_TYPE = RecordType.nonExtensible(
            new RecordType.Field("columns", SequenceType.STRING_SEQUENCE, false),
            new RecordType.Field("column-index", SequenceType.optional(
                new MapType(BuiltInAtomicType.STRING, SequenceType.SINGLE_INTEGER)), false),
            new RecordType.Field("rows", SequenceType.zeroOrMore(new ArrayItemType(SequenceType.SINGLE_STRING)), false),
            new RecordType.Field("get",
                SequenceType.one(new SpecificFunctionType(
                    new SequenceType[] {
                        BuiltInAtomicType.POSITIVE_INTEGER.one(),
                        SequenceType.one(ChoiceItemType.of(BuiltInAtomicType.POSITIVE_INTEGER, BuiltInAtomicType.STRING)),
                        SequenceType.SINGLE_STRING
                    })),
                false));

        /**
         * Call the function (after arity checking etc)
         *
         * @param context   the evaluation context
         * @param arguments the supplied arguments to the function
         * @return the result of calling the function
         * @throws XPathException if a dynamic error occurs
         */

        /*@Nullable*/
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            // Only the first item is used; an empty input gives an empty sequence before the
            // options are read.
            Item input = arguments[0].head();
            if (input == null) {
                return EmptySequence.INSTANCE;
            }
            MapItem options;

            // With one argument, the empty 4.0 map is used, so every option takes its default.
            if (arguments.Length >= 2) {
                options = (MapItem)arguments[1].head();
            }
            else {
                options = EmptyMap.INSTANCE_40;
            }
            StringValue inputString = (StringValue)input;
            // Supplied options are checked against the option table and merged with defaults at
            // language level 40; validation happens before parsing.
            IDictionary<String, GroundedValue> optionValues = getDetails().optionDetails.processSuppliedOptions(options, context, 40);
            CsvOptionsParameterValidator.validate(optionValues);
            // Rows are parsed first, then wrapped into the record with columns, column-index, rows
            // and get.
            return new CsvRecordGenerator(optionValues)
                .fromRowSequence(CsvParser.parse(inputString, optionValues));
        }
    }
}
