using Saxon.Eej.trans;
using Saxon.Eej.xsltextn.style;
using Saxon.Hej.style;

namespace Saxon.Eej.xsltextn
{
    /// <summary>The extension instructions in the Saxon namespace available from the professional edition.</summary>
    public abstract class SaxonElementFactory
    {
        /// <summary>A new element for the local name, or null if there is no such extension instruction.</summary>
        public static readonly ExtensionElementCreator FACTORY = localname => localname switch
        {
            "array" => new XSLArray(),
            "array-member" => new XSLArrayMember(),
            "assign" => new SaxonAssign(),
            "do" => new SaxonDo(),
            "while" => new SaxonWhile(),
            _ => (StyleElement)null
        };
    }
}
