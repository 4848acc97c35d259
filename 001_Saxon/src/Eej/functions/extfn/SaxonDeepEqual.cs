using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// saxon:deep-equal($a, $b, $collation, $flags): fn:deep-equal under the collation (the default collation if
    /// empty), with flag letters setting the comparison options: c compares comments, p processing instructions,
    /// n namespace prefixes, i in-scope namespaces, w ignores whitespace-only text nodes (each letter the initial
    /// of the fn:deep-equal option it sets).
    /// </summary>
    public class SaxonDeepEqual : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item collationName = arguments[2].head();
            string uri = collationName == null ? getRetainedStaticContext().getDefaultCollationName() : collationName.getStringValue();
            StringCollator collator = context.getConfiguration().getCollation(uri)
                ?? throw new XPathException("Unknown collation " + uri, "FOCH0002", context);
            MapItem options = EmptyMap.INSTANCE_40;
            foreach (char flag in arguments[3].head().getStringValue())
            {
                (string option, AtomicValue value) = flag switch
                {
                    'c' => ("comments", BooleanValue.TRUE),
                    'p' => ("processing-instructions", BooleanValue.TRUE),
                    'n' => ("namespace-prefixes", BooleanValue.TRUE),
                    'i' => ("in-scope-namespaces", BooleanValue.TRUE),
                    'w' => ("whitespace", (AtomicValue)new StringValue("strip")),
                    _ => throw new XPathException("Unknown flag '" + flag + "' in saxon:deep-equal()", "SXDE0001", context)
                };
                options = options.put(new StringValue(option), value);
            }
            return BooleanValue.get(DeepEqual.deepEqual(arguments[0].iterate(), arguments[1].iterate(), context,
                new DeepEqual.DeepEqualOptions(options, context, 40, collator)));
        }
    }
}
