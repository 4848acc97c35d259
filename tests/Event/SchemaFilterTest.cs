using System;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Event
{
    public class SchemaFilterTest
    {
        /// <summary>
        /// One pipeline configuration is shared by every test in this class.
        /// </summary>
        private static readonly PipelineConfiguration pipe = new Configuration().makePipelineConfiguration();

        /// <summary>
        /// Names have an empty prefix; a null namespace means no namespace.
        /// </summary>
        private static void start(Receiver r, string name, NamespaceUri ns = null) =>
            r.startElement(new FingerprintedQName("", ns ?? NamespaceUri.NULL, name), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), Loc.NONE, 0);

        private static void text(Receiver r, string s) => r.characters(StringView.of(s), Loc.NONE, 0);

        [Fact]
        public void ValveSendsTheDocumentByTheNamespaceOfItsFirstElement()
        {
            foreach (bool scm in new[] { true, false })
            {
                EventRecorder primary = new EventRecorder(pipe), alternative = new EventRecorder(pipe);
                // Diversion happens only when the first element is in SCM. Any other namespace,
                // here SCHEMA, leaves the document on the primary branch.
                Valve valve = new Valve(NamespaceUri.SCM, primary, alternative);
                valve.open();
                valve.startDocument(0);
                start(valve, "schema", scm ? NamespaceUri.SCM : NamespaceUri.SCHEMA);
                valve.endElement();
                valve.endDocument();
                valve.close();
                Assert.Equal(scm, valve.wasDiverted());
                // open and startDocument come before the element that decides the branch, yet they
                // reach only the chosen receiver.
                Assert.Equal(new[] { "open", "doc", "<schema [] {}", "</>", "/doc", "close" }, (scm ? alternative : primary).events);
                Assert.Empty((scm ? primary : alternative).events);
            }
        }

        [Fact]
        public void DocumentValidatorRequiresOneElementAndNoText()
        {
            // Cases that fail: a second top-level element, non-whitespace text at top level, and a
            // document ended with no element.
            foreach (Action<Receiver> body in new Action<Receiver>[] {
                r => { start(r, "a"); r.endElement(); start(r, "b"); },
                r => { text(r, "x"); },
                r => { text(r, " "); r.endDocument(); } })
            {
                // The error code given here is the one each failure reports.
                DocumentValidator dv = new DocumentValidator(new EventRecorder(pipe), "XTTE1550");
                dv.startDocument(0);
                XPathException e = Assert.Throws<XPathException>(() => body(dv));
                Assert.Equal("XTTE1550", e.getErrorCodeQName().getLocalPart());
            }
        }

        [Fact]
        public void PathAndChecksumFollowTheContent()
        {
            PathMaintainer path = new PathMaintainer(new EventRecorder(pipe));
            // The second b follows a c sibling, and c does not count, so the path is /a[1]/b[2].
            start(path, "a"); start(path, "b"); path.endElement(); start(path, "c"); path.endElement(); start(path, "b");
            Assert.Equal("/a[1]/b[2]", path.getAbsolutePath().ToString());

            int written = send(new CheckSumFilter(new EventRecorder(pipe)), "text", null).getChecksum();
            // The checksum is written as unsigned hex, so a negative int never gets a minus sign.
            string sigma = ((uint)written).ToString("x");
            Assert.True(send(new CheckSumFilter(new EventRecorder(pipe)), "text", sigma).isChecksumCorrect());
            // One added character in the content keeps the checksum found but makes it mismatch.
            CheckSumFilter altered = send(new CheckSumFilter(new EventRecorder(pipe)), "texts", sigma);
            Assert.True(altered.isChecksumFound());
            Assert.False(altered.isChecksumCorrect());
        }

        private static CheckSumFilter send(CheckSumFilter filter, string content, string sigma)
        {
            // Checking is on only when an expected sigma is supplied.
            filter.setCheckExistingChecksum(sigma != null);
            filter.startDocument(0);
            start(filter, "a");
            text(filter, content);
            filter.endElement();
            if (sigma != null)
            {
                // The sigma instruction comes after the root element has ended and before
                // endDocument.
                filter.processingInstruction(CheckSumFilter.SIGMA, StringView.of(sigma), Loc.NONE, 0);
            }
            filter.endDocument();
            return filter;
        }
    }
}
