namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>
    /// The xhtml output method (XHTML 1.0 rules): XML output in which empty elements of the XHTML
    /// namespace are written as <c>&lt;br /&gt;</c> if they are void in HTML, and as
    /// <c>&lt;p&gt;&lt;/p&gt;</c> otherwise.
    /// </summary>
    public class XHTML1Emitter : XMLEmitter
    {
        private static readonly ISet<string> emptyTags1 = new global::System.Collections.Generic.HashSet<string> {
            "area", "base", "basefont", "br", "col", "frame", "hr", "img", "input", "isindex", "link", "meta", "param" };

        private readonly List<bool> xhtmlStack = new List<bool>();

        protected virtual bool isEmptyTag(string localName) => emptyTags1.Contains(localName);

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            base.startElement(elemName, type, attributes, namespaces, location, properties);
            xhtmlStack.Add(elemName.hasURI(NamespaceUri.XHTML));
        }

        public override void endElement()
        {
            base.endElement();
            xhtmlStack.RemoveAt(xhtmlStack.Count - 1);
        }

        protected override string emptyElementTagCloser(string displayName)
        {
            if (!xhtmlStack[xhtmlStack.Count - 1])
            {
                return "/>";
            }
            int colon = displayName.IndexOf(':');
            return isEmptyTag(colon < 0 ? displayName : displayName.Substring(colon + 1)) ? " />" : "></" + displayName + ">";
        }
    }
}
