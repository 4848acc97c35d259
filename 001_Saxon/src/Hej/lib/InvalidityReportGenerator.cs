namespace Saxon.Hej.lib
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An InvalidityHandler that writes a validation report as XML to a Receiver: a
    /// <c>validation-report</c> element (attributes <c>system-id</c>, <c>xsd-version</c>) holding one
    /// <c>error</c> element per invalidity (attributes <c>line</c>, <c>column</c>, <c>system-id</c>
    /// where it differs from the document's, <c>path</c>, <c>context-path</c>, <c>code</c>,
    /// <c>constraint</c>; the message as content) and a closing <c>summary</c> element with the
    /// <c>outcome</c> (valid or invalid) and the number of <c>errors</c>, all in REPORT_NS.
    /// </summary>
    public class InvalidityReportGenerator : InvalidityHandler
    {
        public static readonly NamespaceUri REPORT_NS = NamespaceUri.of("http://ns.weldelia.com/validation-report");

        private static readonly NamespaceMap namespaces = NamespaceMap.of("", REPORT_NS);

        protected readonly Configuration config;
        private Receiver receiver;
        private string xsdVersion;
        private string systemId;
        private bool started;
        private int errorCount;

        public InvalidityReportGenerator(Configuration config)
        {
            this.config = config;
        }

        /// <summary>Set the Receiver the report is written to.</summary>
        public void setReceiver(Receiver receiver)
        {
            this.receiver = receiver;
        }

        /// <summary>Set the XML Schema version ("1.0" or "1.1") the report names.</summary>
        public void setXsdVersion(string version)
        {
            xsdVersion = version;
        }

        public virtual void startReporting(string systemId)
        {
            this.systemId = systemId;
            errorCount = 0;
            started = true;
            receiver.open();
            receiver.startDocument(0);
            startElement("validation-report", "system-id", systemId, "xsd-version", xsdVersion);
        }

        public virtual void reportInvalidity(Invalidity failure)
        {
            if (!started)
            {
                startReporting(null);
            }
            errorCount++;
            string sysId = failure.getSystemId();
            startElement("error",
                "line", failure.getLineNumber() > 0 ? failure.getLineNumber().ToString() : null,
                "column", failure.getColumnNumber() > 0 ? failure.getColumnNumber().ToString() : null,
                "system-id", string.IsNullOrEmpty(sysId) || sysId == systemId ? null : sysId,
                "path", failure.getPath()?.getPathUsingUris(),
                "context-path", failure.getContextPath()?.getPathUsingUris(),
                "code", failure.getErrorCode(),
                "constraint", failure.getConstraintReference());
            if (!string.IsNullOrEmpty(failure.getMessage()))
            {
                receiver.characters(StringView.of(failure.getMessage()), Loc.NONE, 0);
            }
            receiver.endElement();
        }

        /// <summary>Finish the report (writing an empty one if the episode never started); the report goes to the Receiver, so the result is empty.</summary>
        public virtual Sequence endReporting()
        {
            if (!started)
            {
                startReporting(null);
            }
            startElement("summary", "outcome", errorCount == 0 ? "valid" : "invalid", "errors", errorCount.ToString());
            receiver.endElement();
            receiver.endElement();
            receiver.endDocument();
            receiver.close();
            started = false;
            return EmptySequence.INSTANCE;
        }

        /// <summary>Start an element in the report namespace with the attributes whose value (given after each name) is not null.</summary>
        private void startElement(string name, params string[] attributes)
        {
            List<AttributeInfo> list = new List<AttributeInfo>();
            for (int i = 0; i < attributes.Length; i += 2)
            {
                if (attributes[i + 1] != null)
                {
                    list.Add(new AttributeInfo(new NoNamespaceName(attributes[i]), BuiltInAtomicType.UNTYPED_ATOMIC, attributes[i + 1], Loc.NONE, 0));
                }
            }
            receiver.startElement(new FingerprintedQName("", REPORT_NS, name), Untyped.INSTANCE, SmallAttributeMap.of(list), namespaces, Loc.NONE, 0);
        }
    }
}
