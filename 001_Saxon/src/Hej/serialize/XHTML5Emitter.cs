namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;

    /// <summary>
    /// The xhtml output method with HTML5 rules: the HTML5 void elements are written as
    /// <c>&lt;br /&gt;</c>, and a document whose first element is <c>html</c> gets
    /// <c>&lt;!DOCTYPE html&gt;</c> when no doctype-system is given.
    /// </summary>
    public class XHTML5Emitter : XHTML1Emitter
    {
        internal static readonly ISet<string> emptyTags5 = new global::System.Collections.Generic.HashSet<string> {
            "area", "base", "basefont", "bgsound", "br", "col", "embed", "frame", "hr", "img", "input", "keygen",
            "link", "meta", "param", "source", "track", "wbr" };

        protected override bool isEmptyTag(string localName) => emptyTags5.Contains(localName);

        protected override void writeDocTypeIfRequested(NodeName name)
        {
            if (outputProperties.getProperty(SaxonOutputKeys.DOCTYPE_SYSTEM) == null)
            {
                if (name.getLocalPart().Equals("html", global::System.StringComparison.OrdinalIgnoreCase))
                {
                    writer.write("<!DOCTYPE html>\n");
                }
            }
            else
            {
                base.writeDocTypeIfRequested(name);
            }
        }
    }
}
