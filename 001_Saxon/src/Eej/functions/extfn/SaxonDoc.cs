using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>The parsing options of the saxon: document functions (saxon:parse): base-uri and strip-space (all, ignorable or none).</summary>
    public class SaxonDoc
    {
        public static OptionsParameter makeOptionsParameter(int version)
        {
            OptionsParameter op = new OptionsParameter(version);
            op.addAllowedOption("base-uri", SequenceType.OPTIONAL_STRING);
            // base-uri may be absent, while strip-space must be exactly one string.
            op.addAllowedOption("strip-space", SequenceType.SINGLE_STRING);
            return op;
        }

        /// <summary>The parse options the processed option values ask for.</summary>
        public static ParseOptions setParseOptions(RetainedStaticContext rsc, IDictionary<string, GroundedValue> options, XPathContext context)
        {
            ParseOptions result = new ParseOptions();
            GroundedValue strip = MapUtils.Get(options, "strip-space");
            // When strip-space is absent, the default parse options are returned unchanged.
            if (strip != null)
            {
                // Values are matched exactly, so "All" or " all" fails with XPTY0004.
                result = result.withSpaceStrippingRule(strip.getStringValue() switch
                {
                    "all" => AllElementsSpaceStrippingRule.INSTANCE,
                    "ignorable" => IgnorableSpaceStrippingRule.INSTANCE,
                    "none" => NoElementsSpaceStrippingRule.INSTANCE,
                    string s => throw new XPathException("Invalid value for strip-space option: " + s, "XPTY0004")
                });
            }
            return result;
        }
    }
}
