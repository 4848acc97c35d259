namespace Saxon.Impl.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Schema;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pull;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// A <see cref="PullProvider"/> reading a document from a .NET <see cref="XmlReader"/>. Adjacent
    /// text, CDATA sections and expanded entities give one TEXT event; whitespace outside the
    /// document element is dropped; parse errors are XPathExceptions with code SXXP0003.
    /// </summary>
    public class DotNetPullProvider : PullProvider
    {
        private const string XMLNS = "http://www.w3.org/2000/xmlns/";

        private XmlReader reader;
        private PipelineConfiguration pipe;
        private string baseURI;
        private bool started;
        private bool ahead;       // the reader is on a node not yet turned into an event
        private bool atEnd;       // the reader has no more nodes
        private bool emptyElementOpen;
        private int openElements;
        private PullEvent current = PullEvent.START_DOCUMENT;
        private NodeName nodeName;
        private AttributeMap attributes;
        private NamespaceBinding[] namespaces;
        private UnicodeString stringValue;
        private Location location = Loc.NONE;
        private List<NamespaceBinding> inScope;   // namespaces of a start element within a larger document
        private readonly Dictionary<string, int> idAttributes = new Dictionary<string, int>();   // "element attribute" → IS_ID or IS_IDREF, from the ATTLIST declarations of the DTD

        /// <summary>The reader is positioned before the document, or on the node (such as an element) to start from.</summary>
        public DotNetPullProvider(XmlReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// When set, whitespace the parser reports as ignorable (element content under a DTD) gives no
        /// text.
        /// </summary>
        public bool IgnoreIgnorableWhitespace { get; set; }

        /// <summary>
        /// Whether the document may go without a DOCTYPE declaration. When false (DTD validation
        /// required), a document element with no DOCTYPE before it is an error; reading a DOCTYPE makes
        /// it true.
        /// </summary>
        public bool DocTypeOk { get; set; } = true;

        /// <summary>The resolver the reader reads the external DTD subset with (null if it reads none); its ID declarations are read through it too.</summary>
        public XmlResolver DtdResolver { get; set; }

        /// <summary>The base URI used where the reader gives none.</summary>
        public void setBaseURI(string baseURI)
        {
            this.baseURI = baseURI;
        }

        public void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            this.pipe = pipe;
        }

        public PipelineConfiguration getPipelineConfiguration() => pipe;

        public NodeName getNodeName() => nodeName;

        public AttributeMap getAttributes() => attributes;

        public NamespaceBinding[] getNamespaceDeclarations() => namespaces;

        public UnicodeString getStringValue() => stringValue;

        public Location getSourceLocator() => location;

        public void close()
        {
            reader.Close();
        }

        public PullEvent next()
        {
            try
            {
                return current = advance();
            }
            catch (XmlException e)
            {
                throw parseError(e.Message, e.LineNumber, e.LinePosition, e);
            }
            catch (XmlSchemaException e)
            {
                throw parseError(e.Message, e.LineNumber, e.LinePosition, e);
            }
        }

        private XPathException parseError(string message, int line, int column, Exception cause)
        {
            XPathException err = new XPathException(message, cause);
            err.setErrorCode("SXXP0003");
            err.setLocator(new Loc(systemId(), line == 0 ? -1 : line, column == 0 ? -1 : column));
            return err;
        }

        private PullEvent advance()
        {
            if (!started)
            {
                started = true;
                if (reader.ReadState == ReadState.Interactive)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // the element may be inside a larger document whose namespaces it inherits
                        if (reader is IXmlNamespaceResolver resolver)
                        {
                            inScope = new List<NamespaceBinding>();
                            foreach (KeyValuePair<string, string> b in resolver.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml))
                            {
                                inScope.Add(new NamespaceBinding(b.Key, NamespaceUri.of(b.Value)));
                            }
                        }
                        reader = reader.ReadSubtree();
                    }
                    else
                    {
                        ahead = true;
                    }
                }
                location = here();
                return PullEvent.START_DOCUMENT;
            }
            if (emptyElementOpen)
            {
                emptyElementOpen = false;
                openElements--;
                return PullEvent.END_ELEMENT;
            }
            if (current == PullEvent.END_DOCUMENT || current == PullEvent.END_OF_INPUT)
            {
                return PullEvent.END_OF_INPUT;
            }
            while (true)
            {
                if (!ahead && !read())
                {
                    return PullEvent.END_DOCUMENT;
                }
                ahead = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!DocTypeOk)
                        {
                            XPathException err = new XPathException("DTD validation was requested, but the document has no DOCTYPE declaration", "SXXP0003");
                            err.setLocator(here());
                            throw err;
                        }
                        startElement();
                        return PullEvent.START_ELEMENT;
                    case XmlNodeType.EndElement:
                        openElements--;
                        location = here();
                        return PullEvent.END_ELEMENT;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.Whitespace:
                        if (readText())
                        {
                            return PullEvent.TEXT;
                        }
                        break;
                    case XmlNodeType.Comment:
                        location = here();
                        stringValue = StringView.tidy(reader.Value);
                        return PullEvent.COMMENT;
                    case XmlNodeType.ProcessingInstruction:
                        location = here();
                        nodeName = new NoNamespaceName(reader.Name);
                        stringValue = StringView.tidy(reader.Value);
                        return PullEvent.PROCESSING_INSTRUCTION;
                    case XmlNodeType.DocumentType:
                        DocTypeOk = true;
                        if (DtdResolver != null && reader.GetAttribute("SYSTEM") is string dtd)
                        {
                            using (StreamReader text = new StreamReader((Stream)DtdResolver.GetEntity(DtdResolver.ResolveUri(string.IsNullOrEmpty(systemId()) ? null : new Uri(systemId()), dtd), null, typeof(Stream))))
                            {
                                readIdAttributes(text.ReadToEnd());
                            }
                        }
                        readIdAttributes(reader.Value);
                        break;
                    case XmlNodeType.EntityReference:
                        resolveEntity();
                        break;
                }
            }
        }

        private bool read()
        {
            if (!atEnd && !reader.Read())
            {
                atEnd = true;
            }
            return !atEnd;
        }

        private void resolveEntity()
        {
            if (!reader.CanResolveEntity)
            {
                XPathException err = new XPathException("Cannot expand the entity reference &" + reader.Name + ";", "SXXP0003");
                err.setLocator(here());
                throw err;
            }
            reader.ResolveEntity();
        }

        /// <summary>
        /// Gather the text from here up to the next node of another kind, leaving the reader on that
        /// node. False if there is no text to report: only ignorable whitespace, or text outside the
        /// document element.
        /// </summary>
        private bool readText()
        {
            location = here();
            StringBuilder text = new StringBuilder();
            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.SignificantWhitespace:
                        text.Append(reader.Value);
                        break;
                    case XmlNodeType.Whitespace:
                        if (!IgnoreIgnorableWhitespace)
                        {
                            text.Append(reader.Value);
                        }
                        break;
                    case XmlNodeType.EntityReference:
                        resolveEntity();
                        break;
                    case XmlNodeType.EndEntity:
                        break;
                    default:
                        ahead = true;
                        return setText(text);
                }
            } while (read());
            return setText(text);
        }

        private bool setText(StringBuilder text)
        {
            if (text.Length == 0 || openElements == 0)
            {
                return false;
            }
            stringValue = StringView.tidy(text.ToString());
            return true;
        }

        private void startElement()
        {
            location = here();
            nodeName = makeName(reader.Prefix, reader.NamespaceURI, reader.LocalName);
            emptyElementOpen = reader.IsEmptyElement;
            List<AttributeInfo> atts = new List<AttributeInfo>();
            List<NamespaceBinding> decls = new List<NamespaceBinding>();
            bool outermost = openElements++ == 0 && inScope != null;
            if (outermost)
            {
                decls.AddRange(inScope);
            }
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.NamespaceURI == XMLNS)
                    {
                        if (!outermost)
                        {
                            decls.Add(new NamespaceBinding(reader.Prefix.Length == 0 ? "" : reader.LocalName, NamespaceUri.of(reader.Value)));
                        }
                    }
                    else if (!reader.IsDefault || pipe.getParseOptions().isExpandAttributeDefaults())
                    {
                        atts.Add(new AttributeInfo(makeName(reader.Prefix, reader.NamespaceURI, reader.LocalName),
                            BuiltInAtomicType.UNTYPED_ATOMIC, reader.Value, location,
                            (reader.IsDefault ? ReceiverOption.DEFAULTED_VALUE : ReceiverOption.NONE)
                            | idAttributes.GetValueOrDefault(nodeName.getDisplayName() + " " + reader.Name)));
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            attributes = atts.Count == 0 ? EmptyAttributeMap.INSTANCE : SmallAttributeMap.of(atts);
            namespaces = decls.ToArray();
        }

        /// <summary>
        /// Note the attributes declared ID, IDREF or IDREFS in a DTD subset (the reader does not
        /// tell the declared type of an attribute).
        /// </summary>
        private void readIdAttributes(string subset)
        {
            subset = Regex.Replace(subset, "<!--.*?-->", "", RegexOptions.Singleline);
            foreach (Match list in Regex.Matches(subset, "<!ATTLIST\\s+(\\S+)((?:[^>\"']|\"[^\"]*\"|'[^']*')*)>"))
            {
                foreach (Match def in Regex.Matches(list.Groups[2].Value,
                    "([^\\s(]+)\\s+(\\([^)]*\\)|NOTATION\\s*\\([^)]*\\)|\\S+)\\s+(?:#REQUIRED|#IMPLIED|(?:#FIXED\\s+)?(?:\"[^\"]*\"|'[^']*'))"))
                {
                    string type = def.Groups[2].Value;
                    if (type == "ID" || type == "IDREF" || type == "IDREFS")
                    {
                        idAttributes[list.Groups[1].Value + " " + def.Groups[1].Value] = type == "ID" ? ReceiverOption.IS_ID : ReceiverOption.IS_IDREF;
                    }
                }
            }
        }

        private static NodeName makeName(string prefix, string uri, string local)
        {
            return uri.Length == 0 ? new NoNamespaceName(local) : new FingerprintedQName(prefix, NamespaceUri.of(uri), local);
        }

        private string systemId()
        {
            string uri = reader.BaseURI;
            return string.IsNullOrEmpty(uri) ? baseURI : uri;
        }

        private Location here()
        {
            IXmlLineInfo info = reader as IXmlLineInfo;
            return info != null && info.HasLineInfo() ? new Loc(systemId(), info.LineNumber, info.LinePosition) : new Loc(systemId(), -1, -1);
        }
    }
}
