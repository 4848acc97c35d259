/*
 * Parses a string of XML into a new document tree, using an optional map of parse options. The
 * text is wrapped in a stream source, and the options decide its base URI and space stripping. The
 * events are sent through an optional annotation stripper into a builder whose root is returned.
 * When no strip-space option is given, the whitespace and type-annotation defaults come from the
 * calling stylesheet package.
 */
using System.Collections.Generic;
using System.IO;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.value;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.extfn
{
    public class Parse : SystemFunction{

        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            Controller controller = context.getController();
            Configuration config = controller.getConfiguration();
            AtomicValue sourceText = (AtomicValue)arguments[0].head();
            // An empty first argument yields an empty sequence without any parsing.
            if (sourceText == null) {
                return EmptySequence.INSTANCE;
            }
            Source streamSource = new StreamSource(
                    new StringReader(sourceText.getStringValue()), getStaticBaseUriString());

            IDictionary<string, GroundedValue> options;
            ParseOptions commonParseOptions;
            // With only one argument, defaults are used: an empty option map and fresh
            // ParseOptions.
            if (arguments.Length == 1) {
                options = new Dictionary<string, GroundedValue>();
                commonParseOptions = new ParseOptions();
            } else {
                options = getDetails().optionDetails.processSuppliedOptions((MapItem)arguments[1].head(), context, 40);
                commonParseOptions = SaxonDoc.setParseOptions(getRetainedStaticContext(), options, context);
            }

            // A base-uri option that is absent or empty falls back to the static base URI;
            // otherwise its value becomes the system ID used for resolving relative references in
            // the parsed text.
            if (MapUtils.Get(options, "base-uri") == null ||
                    MapUtils.Get(options, "base-uri").head() == null) {
                streamSource.setSystemId(getStaticBaseUriString());
            } else {
                streamSource.setSystemId(MapUtils.Get(options, "base-uri").head().getStringValue());
            }

            Builder builder = controller.makeBuilder();
            if (builder is TinyBuilder) {
                ((TinyBuilder) builder).setStatistics(config.getTreeStatistics().FN_PARSE_STATISTICS);
            }
            Receiver receiver = builder;
            PackageData pd = getRetainedStaticContext().getPackageData();
            // This applies only when no strip-space option was supplied: inside a stylesheet the
            // package's stripping rule applies, and elsewhere only ignorable whitespace is
            // stripped.
            if (MapUtils.Get(options, "strip-space") == null) {
                if (pd is StylesheetPackage) {
                    commonParseOptions = commonParseOptions.withSpaceStrippingRule(
                            ((StylesheetPackage)pd).getSpaceStrippingRule());
                    if (((StylesheetPackage)pd).isStripsTypeAnnotations()) {
                        receiver = config.getAnnotationStripper(receiver);
                    }
                } else {
                    commonParseOptions = commonParseOptions.withSpaceStrippingRule(
                            IgnorableSpaceStrippingRule.INSTANCE);
                }
            }
            commonParseOptions = commonParseOptions.withErrorReporter(context.getController().getErrorReporter());
            commonParseOptions = setXMLReader(config, commonParseOptions);
            // The receiver may be the annotation stripper rather than the builder, so it is given
            // the builder's pipeline configuration before any events are sent.
            receiver.setPipelineConfiguration(builder.getPipelineConfiguration());

            Sender.send(streamSource, receiver, commonParseOptions);
            NodeInfo root = builder.getCurrentRoot();
            builder.reset();
            return root;
        }

        protected internal ParseOptions setXMLReader(Configuration config, ParseOptions source)  {
            return source;
        }
    }
}
