namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>The html output method for HTML 4.01: HTML elements are those in no namespace.</summary>
    public class HTML40Emitter : HTMLEmitter
    {
        private static readonly ISet<string> emptyTags = new global::System.Collections.Generic.HashSet<string> {
            "area", "base", "basefont", "br", "col", "frame", "hr", "img", "input", "isindex", "link", "meta", "param" };

        protected override bool isEmptyTag(string localName) => emptyTags.Contains(localName);

        /// <summary>
        /// Only no-namespace elements follow the HTML rules. Elements in the XHTML namespace are
        /// written by the XML rules.
        /// </summary>
        protected override bool isHTMLElement(NodeName name) => name.getURI().Length == 0;

        /// <summary>
        /// With neither doctype-system nor doctype-public, no document type declaration is written.
        /// </summary>
        protected override void writeDocTypeWithNullSystemId(NodeName name)
        {
        }

        /// <summary>
        /// An empty foreign element gets an explicit end tag, for example &lt;x&gt;&lt;/x&gt;.
        /// </summary>
        protected override string foreignEmptyElementTagCloser(string displayName) => "></" + displayName + ">";
    }
}
