namespace Saxon.Hej.functions
{
    using System.Text.RegularExpressions;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:parse-xml-fragment($value): the document node of a new tree parsed from the string as an external
    /// general parsed entity: an optional text declaration, then any content. FODC0006 if it is not well-formed.
    /// </summary>
    public class ParseXmlFragment : ParseXml
    {
        private static readonly Regex TEXT_DECLARATION = new Regex(
            @"^<\?xml(\s+version\s*=\s*(""1\.[0-9]+""|'1\.[0-9]+'))?\s+encoding\s*=\s*(""[A-Za-z][A-Za-z0-9._-]*""|'[A-Za-z][A-Za-z0-9._-]*')\s*\?>");

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item text = arguments[0].head();
            if (text == null)
            {
                return EmptySequence.getInstance();
            }
            string content = text.getStringValue();
            if (content.StartsWith("<?xml") && content.Length > 5 && char.IsWhiteSpace(content[5]))
            {
                Match m = TEXT_DECLARATION.Match(content);
                if (!m.Success)
                {
                    throw new XPathException("parse-xml-fragment(): invalid text declaration", "FODC0006", context);
                }
                content = content.Substring(m.Length);
            }
            return parse("<w>" + content + "</w>", b => new WrapperRemover(b), Doc.parseOptions(this, arguments, context), context);
        }

        /// <summary>Passes on everything but the outermost element, the wrapper put round the fragment.</summary>
        private class WrapperRemover : ProxyReceiver
        {
            private int depth;

            public WrapperRemover(Receiver next) : base(next)
            {
            }

            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
            {
                if (depth++ > 0)
                {
                    base.startElement(elemName, type, attributes, namespaces, location, properties);
                }
            }

            public override void endElement()
            {
                if (--depth > 0)
                {
                    base.endElement();
                }
            }
        }
    }
}
