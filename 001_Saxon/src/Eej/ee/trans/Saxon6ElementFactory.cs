using Saxon.Eej.xsltextn;
using Saxon.Hej.style;

namespace Saxon.Eej.ee.trans
{
    /// <summary>The extension instructions of the legacy extension namespace: only saxon6:output, an xsl:result-document.</summary>
    public abstract class Saxon6ElementFactory
    {
        public static readonly ExtensionElementCreator FACTORY = localname => localname == "output" ? new XSLResultDocument() : null;
    }
}
