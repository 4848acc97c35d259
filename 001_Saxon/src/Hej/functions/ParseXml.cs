namespace Saxon.Hej.functions
{
    using System;
    using System.IO;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:parse-xml($value): the document node of a new tree parsed from the string; its base URI is
    /// the static base URI, and it has no document URI. FODC0006 if the string is not a well-formed document.
    /// </summary>
    public class ParseXml : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item text = arguments[0].head();
            return text == null ? EmptySequence.getInstance() : parse(text.getStringValue(), null, Doc.parseOptions(this, arguments, context), context);
        }

        /// <summary>The parsing options of the 4.0 function: those of <see cref="Doc.makeOptionsParameter"/>.</summary>
        public static OptionsParameter makeOptionsParameter(int version) => Doc.makeOptionsParameter(version);

        /// <summary>Parses the text into a new tree, sending it through the filter made from the builder if one is given.</summary>
        protected NodeInfo parse(string text, Func<Receiver, Receiver> filter, lib.ParseOptions options, XPathContext context)
        {
            string baseURI = getStaticBaseUriString();
            Builder builder = context.getController().makeBuilder();
            try
            {
                Receiver target = filter == null ? builder : filter(builder);
                SpaceStrippingRule rule = options.getSpaceStrippingRule();
                Sender.send(new StreamSource(new StringReader(text), baseURI), rule == null || rule == NoElementsSpaceStrippingRule.INSTANCE ? target : new Stripper(rule, target), options);
            }
            catch (Exception e) when (e is XPathException || e is UncheckedXPathException || e is System.Xml.XmlException)
            {
                throw new XPathException(getFunctionName().getLocalPart() + "(): the string is not well-formed: " + e.Message, "FODC0006", context);
            }
            builder.setSystemId(null);
            builder.setBaseURI(baseURI);
            return builder.getCurrentRoot();
        }
    }
}
