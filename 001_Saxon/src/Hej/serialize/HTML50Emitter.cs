namespace Saxon.Hej.serialize
{
    using Saxon.Hej.om;

    /// <summary>
    /// The html output method for HTML5: HTML elements are those in no namespace or in the XHTML
    /// namespace, and a document whose first element is <c>html</c> gets <c>&lt;!DOCTYPE html&gt;</c>.
    /// </summary>
    public class HTML50Emitter : HTMLEmitter
    {
        protected override bool isEmptyTag(string localName) => XHTML5Emitter.emptyTags5.Contains(localName);

        protected override bool isHTMLElement(NodeName name) => name.getURI().Length == 0 || name.hasURI(NamespaceUri.XHTML);

        protected override void writeDocTypeWithNullSystemId(NodeName name)
        {
            if (name.getLocalPart().Equals("html", global::System.StringComparison.OrdinalIgnoreCase))
            {
                writer.write("<!DOCTYPE html>\n");
            }
        }

        protected override string foreignEmptyElementTagCloser(string displayName) => "/>";
    }
}
