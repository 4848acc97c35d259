namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:doc($uri): the document at the URI, resolved against the static base URI; the same document for the same URI throughout an execution.</summary>
    public class Doc : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item uri = arguments[0].head();
            if (uri == null)
            {
                return EmptySequence.getInstance();
            }
            if (uri.getStringValue().Contains('#'))
            {
                throw new XPathException("The URI passed to doc() must not contain a fragment identifier", "FODC0005", context);
            }
            return DocumentFn.makeDoc(uri.getStringValue(), getStaticBaseUriString(), getRetainedStaticContext()?.getPackageData(),
                parseOptions(this, arguments, context), context, null, false);
        }

        /// <summary>The parsing options (4.0) of doc, doc-available, parse-xml and parse-xml-fragment: dtd-validation, strip-space and xinclude.</summary>
        public static OptionsParameter makeOptionsParameter(int version)
        {
            OptionsParameter op = new OptionsParameter(version);
            foreach (string name in new[] { "dtd-validation", "strip-space", "xinclude" })
            {
                op.addAllowedOption(name, SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
            }
            return op;
        }

        /// <summary>The configuration's parse options, changed as the function's options argument (its second) asks.</summary>
        internal static ParseOptions parseOptions(SystemFunction f, Sequence[] arguments, XPathContext context)
        {
            ParseOptions options = context.getConfiguration().getParseOptions();
            if (arguments.Length < 2 || f.getDetails().optionDetails == null)
            {
                return options;
            }
            IDictionary<string, GroundedValue> o = f.getDetails().optionDetails.processSuppliedOptions((MapItem)arguments[1].head(), context, 40);
            bool flag(string name) => ((BooleanValue)o[name].head()).getBooleanValue();
            options = flag("dtd-validation") ? options.withDTDValidationMode(Validation.STRICT) : options;
            options = flag("strip-space") ? options.withSpaceStrippingRule(AllElementsSpaceStrippingRule.INSTANCE) : options;
            return flag("xinclude") ? options.withXIncludeAware(true) : options;
        }
    }
}
