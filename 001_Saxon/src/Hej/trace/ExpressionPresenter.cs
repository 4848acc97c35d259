namespace Saxon.Hej.trace
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// Writes an expression tree (or a package, schema or route map) as a tree of XML elements
    /// through a Receiver: each construct opens an element, adds attributes, and closes it. Used both
    /// for exporting compiled code and for diagnostic "explain" output.
    /// </summary>
    public class ExpressionPresenter
    {
        /// <summary>The options that govern an export: the target platform and its version.</summary>
        public class ExportOptions
        {
            public string target = "";
            public int targetVersion = 0;
            /// <summary>The number given to each component written, and to each package.</summary>
            public IDictionary<Component, int> componentMap;
            public IDictionary<style.StylesheetPackage, int> packageMap;
            /// <summary>The package at the root of the export.</summary>
            public style.StylesheetPackage rootPackage;
        }

        /// <summary>
        /// The namespaces of a context as written in exported code: space-separated prefix=uri pairs,
        /// "#" standing for the empty prefix (the default namespace, included only if asked for).
        /// </summary>
        public static string getNamespacesAsString(NamespaceMap map, bool includeDefault)
        {
            List<string> pairs = new List<string>();
            foreach (NamespaceBinding b in map)
            {
                if (b.getPrefix().Length > 0 || includeDefault)
                {
                    pairs.Add((b.getPrefix().Length == 0 ? "#" : b.getPrefix()) + "=" + global::System.Uri.EscapeDataString(b.getNamespaceUri().ToString()));
                }
            }
            return string.Join(" ", pairs);
        }

        private Configuration config;
        private Receiver receiver;
        private ComplexContentOutputter cco;
        private NamespaceUri defaultNamespace = NamespaceUri.NULL;
        private string nextRole;
        private int depth;
        private bool checksum;
        private int checksumValue;
        private ExportOptions options = new ExportOptions();

        /// <summary>An uninitialized presenter: call init before use.</summary>
        public ExpressionPresenter() { }

        /// <summary>A presenter for diagnostic output, written with indentation to the standard error stream.</summary>
        public ExpressionPresenter(Configuration config)
            : this(config, new StreamResult(global::System.Console.Error), false) { }

        /// <summary>A presenter writing serialized XML to a result; with checksum, a checksum ends the output.</summary>
        public ExpressionPresenter(Configuration config, StreamResult result, bool checksum)
        {
            init(config, result, checksum);
        }

        /// <summary>A presenter sending its events to a receiver, for example a tree builder.</summary>
        public ExpressionPresenter(Configuration config, Receiver receiver)
        {
            init(config, receiver, false);
        }

        /// <summary>Serialize the output as indented XML to a result.</summary>
        public void init(Configuration config, StreamResult result, bool checksum)
        {
            Properties props = new Properties();
            props.setProperty(SaxonOutputKeys.METHOD, "xml");
            props.setProperty(SaxonOutputKeys.INDENT, "yes");
            props.setProperty(SaxonOutputKeys.OMIT_XML_DECLARATION, "yes");
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            Receiver r = config.getSerializerFactory().getReceiver(result, new SerializationProperties(props), pipe);
            init(config, r, checksum);
        }

        /// <summary>Send the output to a receiver, which is opened and given a document start.</summary>
        public void init(Configuration config, Receiver receiver, bool checksum)
        {
            this.config = config;
            this.receiver = receiver;
            this.checksum = checksum;
            cco = new ComplexContentOutputter(receiver);
            cco.open();
            cco.startDocument(ReceiverOption.NONE);
        }

        public Configuration getConfiguration() => config;

        public Receiver getReceiver() => receiver;

        public ComplexContentOutputter getComplexContentOutputter() => cco;

        public ExportOptions getOptions() => options;

        public void setOptions(ExportOptions options)
        {
            this.options = options;
        }

        /// <summary>Put the elements written from now on in this namespace, as the default namespace.</summary>
        public void setDefaultNamespace(NamespaceUri uri)
        {
            defaultNamespace = uri;
        }

        /// <summary>Give the next element a "role" attribute naming its part in its parent.</summary>
        public void setChildRole(string role)
        {
            nextRole = role;
        }

        // The retained static context in force at each open element.
        private readonly Stack<RetainedStaticContext> contexts = new Stack<RetainedStaticContext>();

        /// <summary>
        /// Open an element for an expression; returns the new depth. Where the expression's retained static context
        /// differs from the one in force, its base URI, namespaces (as getNamespacesAsString writes them), default
        /// collation and default element namespace are written as the attributes baseUri, ns, dColl and dElem.
        /// </summary>
        public int startElement(string name, Expression expr)
        {
            int d = startElement(name);
            RetainedStaticContext rsc = expr?.getLocalRetainedStaticContext();
            RetainedStaticContext current = contexts.Pop();
            if (rsc != null && (current == null || contextString(rsc) != contextString(current)))
            {
                emitAttribute("baseUri", rsc.getStaticBaseUriString());
                emitAttribute("ns", getNamespacesAsString(NamespaceMap.fromNamespaceResolver(rsc), false));
                emitAttribute("dColl", rsc.getDefaultCollationName());
                emitAttribute("dElem", rsc.getDefaultElementNamespace()?.ToString());
                current = rsc;
            }
            contexts.Push(current);
            return d;
        }

        private static string contextString(RetainedStaticContext rsc) => rsc.getStaticBaseUriString() + "|" + rsc.getDefaultCollationName() + "|"
            + rsc.getDefaultElementNamespace() + "|" + getNamespacesAsString(NamespaceMap.fromNamespaceResolver(rsc), false);

        /// <summary>Open an element; returns the new depth.</summary>
        public int startElement(string name)
        {
            NodeName elemName = new FingerprintedQName("", defaultNamespace, name);
            cco.startElement(elemName, Untyped.getInstance(), Loc.NONE, ReceiverOption.NONE);
            if (defaultNamespace != NamespaceUri.NULL)
            {
                cco.@namespace("", defaultNamespace, ReceiverOption.NONE);
            }
            addToChecksum(name);
            contexts.Push(contexts.Count == 0 ? null : contexts.Peek());
            if (nextRole != null)
            {
                emitAttribute("role", nextRole);
                nextRole = null;
            }
            return ++depth;
        }

        /// <summary>Declare a namespace on the element just started.</summary>
        public void @namespace(string prefix, NamespaceUri uri)
        {
            cco.@namespace(prefix, uri, ReceiverOption.NONE);
        }

        public void emitAttribute(string name, string value)
        {
            if (value == null)
            {
                return;
            }
            cco.attribute(new NoNamespaceName(name), BuiltInAtomicType.UNTYPED_ATOMIC, value, Loc.NONE, ReceiverOption.NONE);
            addToChecksum(name);
            addToChecksum(value);
        }

        /// <summary>Emit a QName-valued attribute in the form Q{uri}local.</summary>
        public void emitAttribute(string name, StructuredQName value)
        {
            emitAttribute(name, value?.getEQName());
        }

        /// <summary>Close the innermost open element; returns the remaining depth.</summary>
        public int endElement()
        {
            contexts.Pop();
            cco.endElement();
            addToChecksum("/");
            return --depth;
        }

        /// <summary>Open an element holding detail of its parent rather than a subexpression.</summary>
        public void startSubsidiaryElement(string name)
        {
            startElement(name);
        }

        public void endSubsidiaryElement()
        {
            endElement();
        }

        /// <summary>End the document (adding the checksum if requested) and close the output.</summary>
        public void close()
        {
            if (checksum)
            {
                cco.processingInstruction("\u03A3", StringView.of(checksumValue.ToString("x8")), Loc.NONE, ReceiverOption.NONE);
            }
            cco.endDocument();
            cco.close();
        }

        private void addToChecksum(string s)
        {
            foreach (char c in s)
            {
                checksumValue = (checksumValue << 5 | (int)((uint)checksumValue >> 27)) ^ c;
            }
            checksumValue = checksumValue * 31 + 1;
        }
    }
}
