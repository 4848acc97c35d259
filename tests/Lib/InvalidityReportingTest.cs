using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Lib
{
    public class InvalidityReportingTest
    {
        private static readonly NamespaceUri T = NamespaceUri.of("urn:t");

        /// <summary>The path to the second item of &lt;doc xmlns:t="urn:t"&gt;&lt;t:item/&gt;&lt;t:item/&gt;&lt;/doc&gt;.</summary>
        private static AbsolutePath secondItemPath(Configuration config)
        {
            TinyBuilder b = new TinyBuilder(new PipelineConfiguration(config));
            b.open();
            b.startDocument(0);
            NamespaceMap ns = NamespaceMap.of("t", T);
            b.startElement(new NoNamespaceName("doc"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, ns, Loc.NONE, 0);
            for (int i = 0; i < 2; i++)
            {
                b.startElement(new FingerprintedQName("t", T, "item"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, ns, Loc.NONE, 0);
                b.endElement();
            }
            b.endElement();
            b.endDocument();
            b.close();
            NodeInfo doc = b.getCurrentRoot();
            // First() is the doc element and Last() is its second t:item. The path renders as
            // /doc[1]/t:item[2].
            return AbsolutePath.pathToNode(doc.children().First().children().Last());
        }

        private static ValidationFailure failure(string message, AbsolutePath path, Location loc)
        {
            ValidationFailure f = new ValidationFailure(message);
            // Part 1 and clause 2.4 are logged as "cvc-complex-type.2.4 (XML Schema Part 1)".
            f.setConstraintReference(1, "cvc-complex-type", "2.4");
            f.setPath(path);
            f.setLocator(loc);
            return f;
        }

        [Fact]
        public void StandardHandlerLogsLocationCodeConstraintAndPathAndCountsErrors()
        {
            StringWriter log = new StringWriter();
            TextWriter stderr = Console.Error;
            Configuration config;
            // The configuration takes its error stream when it is constructed. The handler's later
            // output therefore goes to log even after stderr is restored.
            Console.SetError(log);
            try
            {
                config = new Configuration();
            }
            finally
            {
                Console.SetError(stderr);
            }
            AbsolutePath path = secondItemPath(config);
            StandardInvalidityHandler h = new StandardInvalidityHandler(config);
            h.startReporting("file:///in.xml");
            // The location has no system id, so the header uses the one given to startReporting.
            h.reportInvalidity(failure("Unexpected element", path, new Loc(null, 4, 9)));
            ValidationFailure bare = new ValidationFailure("Too short");
            // A context path is logged as "Context:" rather than "Path:".
            bare.setContextPath(path);
            // A line of -1 drops "on line ... column ..." from the header. The failure's own
            // system id replaces the document's.
            bare.setLocator(new Loc("file:///other.xml", -1, -1));
            h.reportInvalidity(bare);
            Assert.Equal(2, h.getErrorCount());
            // This handler writes only to the log, so endReporting yields an empty sequence.
            Assert.Equal(0, h.endReporting().materialize().getLength());
            Assert.Equal("Validation error on line 4 column 9 of file:///in.xml:\n  FORG0001: Unexpected element\n"
                + "  Constraint: cvc-complex-type.2.4 (XML Schema Part 1)\n  Path: /doc[1]/t:item[2]\n"
                + "Validation error of file:///other.xml:\n  FORG0001: Too short\n  Context: /doc[1]/t:item[2]\n",
                log.ToString().Replace("\r\n", "\n"));
            // Starting a new run resets the error count to zero.
            h.startReporting(null);
            Assert.Equal(0, h.getErrorCount());
        }

        /// <summary>
        /// Records every error. When stopWith is set, it also marks the error as terminating.
        /// </summary>
        private class Recorder : ErrorReporter
        {
            public readonly List<XmlProcessingError> errors = new List<XmlProcessingError>();
            public string stopWith;

            public void report(XmlProcessingError error)
            {
                errors.Add(error);
                if (stopWith != null)
                {
                    error.setTerminationMessage(stopWith);
                }
            }
        }

        [Fact]
        public void WrappedErrorReporterGetsErrorsWithPathAndCanStopValidation()
        {
            Configuration config = new Configuration();
            Recorder rec = new Recorder();
            InvalidityHandler h = new InvalidityHandlerWrappingErrorReporter(rec);
            h.startReporting("file:///in.xml");
            h.reportInvalidity(failure("Unexpected element", secondItemPath(config), new Loc("file:///in.xml", 4, 9)));
            XmlProcessingError e = rec.errors[0];
            // The path is appended to the message in parentheses.
            Assert.Equal("Unexpected element (at /doc[1]/t:item[2])", e.getMessage());
            Assert.Equal("FORG0001", e.getErrorCodeQName().getLocalPart());
            Assert.Equal(4, e.getLocation().getLineNumber());
            Assert.False(e.isWarning());

            rec.stopWith = "Too many errors";
            // A termination message makes reportInvalidity throw. The exception carries that
            // message and the failure's code.
            XPathException stop = Assert.ThrowsAny<XPathException>(() => h.reportInvalidity(new ValidationFailure("Bad value")));
            Assert.Equal("Too many errors", stop.Message);
            Assert.Equal("FORG0001", stop.getErrorCodeQName().getLocalPart());
            Assert.Equal(0, h.endReporting().materialize().getLength());
        }

        /// <summary>
        /// The XML declaration is omitted so that the output can be compared as an exact string.
        /// </summary>
        private static string report(Action<InvalidityReportGenerator> run)
        {
            Configuration config = new Configuration();
            StringWriter sw = new StringWriter();
            Properties p = new Properties();
            p.setProperty("omit-xml-declaration", "yes");
            InvalidityReportGenerator g = config.createValidityReporter();
            g.setReceiver(config.getSerializerFactory().getReceiver(new StreamResult(sw), new SerializationProperties(p), config.makePipelineConfiguration()));
            g.setXsdVersion("1.1");
            run(g);
            return sw.ToString();
        }

        [Fact]
        public void ReportGeneratorWritesOneElementPerFailureAndASummary()
        {
            AbsolutePath path = secondItemPath(new Configuration());
            string xml = report(g =>
            {
                g.startReporting("file:///in.xml");
                g.reportInvalidity(failure("Unexpected <b>", path, new Loc("file:///in.xml", 4, 9)));
                ValidationFailure f = new ValidationFailure("Bad value");
                f.setLocator(new Loc("file:///ent.xml", 2, -1));
                f.setContextPath(path);
                g.reportInvalidity(f);
                g.endReporting();
            });
            string ns = " xmlns=\"" + InvalidityReportGenerator.REPORT_NS + "\"";
            // The report writes paths in Q{uri}local form, not with prefixes. A column of -1 is
            // omitted. A system-id appears on an error only when a location gives one. Markup in
            // messages is escaped.
            Assert.Equal("<validation-report" + ns + " system-id=\"file:///in.xml\" xsd-version=\"1.1\">"
                + "<error line=\"4\" column=\"9\" path=\"/doc[1]/Q{urn:t}item[2]\" code=\"FORG0001\" constraint=\"cvc-complex-type.2.4\">Unexpected &lt;b&gt;</error>"
                + "<error line=\"2\" system-id=\"file:///ent.xml\" context-path=\"/doc[1]/Q{urn:t}item[2]\" code=\"FORG0001\">Bad value</error>"
                + "<summary outcome=\"invalid\" errors=\"2\"/></validation-report>", xml);

            // A run that ends without starting (the document could not be read) still gives a complete report.
            Assert.Equal("<validation-report" + ns + " xsd-version=\"1.1\"><summary outcome=\"valid\" errors=\"0\"/></validation-report>",
                report(g => g.endReporting()));
        }
    }
}
