using System.Collections.Generic;
using System.IO;
using Saxon.Eej.config;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Streaming
{
    /// <summary>
    /// Runs the streaming engine from behind its gates, on an unlicensed EnterpriseConfiguration: the body of an
    /// xsl:source-document is analysed with a ContextItemStaticInfoEE, inverted and fed with parse events through a
    /// WatchManager, as StreamInstr.push does once its instruction exists.
    /// </summary>
    internal static class StreamHarness
    {
        private const string Head = "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:xs='http://www.w3.org/2001/XMLSchema'>";

        internal static StreamSource Source(string body) => new StreamSource(new StringReader(Head + body + "</xsl:stylesheet>"), "file:///s.xsl");

        internal static PreparedStylesheet Compile(Configuration config, string body) => Compilation.compileSingletonPackage(config, new CompilerInfo(config), Source(body));

        /// <summary>The body of the first xsl:source-document of template main.</summary>
        internal static SourceDocument SourceDocumentOf(PreparedStylesheet pss)
        {
            Expression e = pss.getNamedTemplate(new StructuredQName("", NamespaceUri.NULL, "main")).getBody();
            return Find(e);
        }

        private static SourceDocument Find(Expression e)
        {
            if (e is SourceDocument sd) return sd;
            foreach (Operand o in e.operands())
            {
                SourceDocument r = Find(o.getChildExpression());
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>The streamability of the body, with the reasons it is not streamable.</summary>
        internal static PostureAndSweep Analyse(Expression body, List<string> reasons) =>
            Streamability.getStreamability(body, new ContextItemStaticInfoEE(AnyItemType.getInstance(), true, Posture.STRIDING), reasons);

        /// <summary>Evaluate the body of the xsl:source-document over the document, streamed and unstreamed.</summary>
        internal static (string streamed, string unstreamed) Run(string stylesheetBody, string xml)
        {
            EnterpriseConfiguration config = new EnterpriseConfiguration();
            PreparedStylesheet pss = Compile(config, stylesheetBody);
            Expression body = SourceDocumentOf(pss).getBody();
            AnalyseRules(pss);
            List<string> reasons = new List<string>();
            Assert.Equal(Posture.GROUNDED, Analyse(body, reasons).getPosture());
            Inversion inversion = Inversion.invertExpression(body, false);
            string streamed = Evaluate(pss, (output, context) =>
            {
                WatchManager wm = new WatchManager(context.getController().makePipelineConfiguration());
                wm.setXPathContext(context);
                wm.setOutputter(output);
                AccumulatorRegistryEE.registerSelectedAccumulators(wm, new HashSet<Saxon.Hej.expr.accum.Accumulator>(pss.getTopLevelPackage().getAccumulatorRegistry().getAllAccumulators()));
                wm.addWatch(new StreamWatch(inversion, wm, context.newContext()), true);
                Sender.send(new StreamSource(new StringReader(xml), "file:///in.xml"), new ContentDetector(wm), config.getParseOptions());
            });
            string unstreamed = Evaluate(pss, (output, context) =>
            {
                TinyBuilder b = new TinyBuilder(config.makePipelineConfiguration());
                Sender.send(new StreamSource(new StringReader(xml), "file:///in.xml"), b, config.getParseOptions());
                NodeInfo doc = b.getCurrentRoot();
                XPathContextMajor c = context.newContext();
                c.setCurrentIterator(new ManualIterator(doc));
                body.process(output, c);
            });
            return (streamed, unstreamed);
        }

        /// <summary>Analyse each rule of the default mode as TemplateRuleEE does once licensed; all must be grounded.</summary>
        private static Component.M AnalyseRules(PreparedStylesheet pss)
        {
            Component.M mode = pss.getDefaultInitialMode();
            mode.getActor().processRules(r =>
            {
                TemplateRule t = (TemplateRule)r.getAction();
                ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(t.getMatchPattern().getItemType());
                info.setContextPostureStriding();
                Assert.Equal(Posture.GROUNDED, Streamability.getStreamability(t.getBody(), info, new List<string>()).getPosture());
            });
            return mode;
        }

        /// <summary>
        /// Apply the template rules of the default mode to the document, streamed (through what
        /// EnterpriseConfiguration.makeStreamingTransformer makes once licensed, after the streamability
        /// analysis of each rule as TemplateRuleEE does it) and unstreamed.
        /// </summary>
        internal static (string streamed, string unstreamed) RunTemplates(string stylesheetBody, string xml)
        {
            EnterpriseConfiguration config = new EnterpriseConfiguration();
            PreparedStylesheet pss = Compile(config, stylesheetBody);
            Component.M mode = AnalyseRules(pss);
            string streamed = Evaluate(pss, (output, context) =>
            {
                WatchManager wm = new WatchManager(context.getController().makePipelineConfiguration());
                wm.setXPathContext(context);
                wm.setOutputter(output);
                ApplyTemplatesAction action = new ApplyTemplatesAction(null, new DecomposingFeed(output, context), context);
                action.setMode(mode);
                action.setWatchManager(wm);
                wm.addWatch(new Trigger(new Saxon.Hej.pattern.ItemTypePattern(Saxon.Hej.type.gnode.NodeKindType.DOCUMENT), action, context), true);
                Sender.send(new StreamSource(new StringReader(xml), "file:///in.xml"), new ContentDetector(wm), config.getParseOptions());
            });
            string unstreamed = Evaluate(pss, (output, context) =>
            {
                TinyBuilder b = new TinyBuilder(config.makePipelineConfiguration());
                Sender.send(new StreamSource(new StringReader(xml), "file:///in.xml"), b, config.getParseOptions());
                context.trackFocus(b.getCurrentRoot().iterate());
                context.setCurrentMode(mode);
                Expression.dispatchTailCall(mode.getActor().applyTemplates(null, null, null, output, context, Saxon.Hej.expr.parser.Loc.NONE));
            });
            return (streamed, unstreamed);
        }

        private static string Evaluate(PreparedStylesheet pss, System.Action<Outputter, XPathContextMajor> run)
        {
            XsltController controller = (XsltController)pss.newController();
            controller.initializeController(new GlobalParameterSet());
            TinyBuilder builder = new TinyBuilder(controller.makePipelineConfiguration());
            ComplexContentOutputter output = new ComplexContentOutputter(builder);
            output.open();
            output.startDocument(0);
            run(output, controller.newXPathContext());
            output.endDocument();
            output.close();
            StringWriter sw = new StringWriter();
            Saxon.Hej.query.QueryResult.serialize(builder.getCurrentRoot(), new StreamResult(sw), new SerializationProperties());
            return sw.ToString();
        }
    }
}
