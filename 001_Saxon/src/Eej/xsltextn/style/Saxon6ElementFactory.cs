using Saxon.Eej.xsltextn;
using Saxon.Hej.style;

namespace Saxon.Eej.xsltextn.style
{
    /// <summary>The extension instructions of the earlier (version 6) vendor namespace: only output, an alias of xsl:result-document.</summary>
    public abstract class Saxon6ElementFactory
    {
        /// <summary>A new element for the local name, or null if there is no such extension instruction.</summary>
        public static readonly ExtensionElementCreator FACTORY = localName => localName == "output" ? new XSLResultDocument() : null;
    }
}
