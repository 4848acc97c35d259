using System.IO;
using System.Xml;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pull;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Impl.Helpers;

namespace Saxon.Tests.Xslt
{
    /// <summary>Source documents for the stylesheet tests, and a runner that serializes the result.</summary>
    internal static class XsltTestSupport
    {
        internal static readonly Configuration Config = new Configuration();

        /// <summary>
        /// Parses xml through XmlReader into a tiny tree under a fixed base URI and returns its
        /// document node.
        /// </summary>
        internal static NodeInfo Doc(string xml)
        {
            PullSource source = new PullSource(new DotNetPullProvider(XmlReader.Create(new StringReader(xml), new XmlReaderSettings(), "file:///in.xml")));
            TinyBuilder builder = new TinyBuilder(Config.makePipelineConfiguration());
            Sender.send(source, builder, null);
            return builder.getCurrentRoot();
        }

        /// <summary>Run the transformation and serialize its principal result (without an XML declaration).</summary>
        internal static string Transform(System.Action<XsltController, Receiver> run, XsltController controller = null)
        {
            // With no controller given, one over an empty Executable is used. That only suits runs
            // that need no compiled stylesheet.
            controller ??= new XsltController(Config, new Executable(Config));
            StringWriter sw = new StringWriter();
            SerializationProperties sp = new SerializationProperties();
            // Without this the declaration would lead every result, and string comparisons would
            // fail.
            sp.setProperty("omit-xml-declaration", "yes");
            Receiver r = Config.getSerializerFactory().getReceiver(new StreamResult(sw), sp, Config.makePipelineConfiguration());
            // The writer is read only after run returns, so run must finish all output before
            // then.
            run(controller, r);
            return sw.ToString();
        }
    }
}
