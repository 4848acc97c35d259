namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:unparsed-text-lines($href, $encoding?): the lines of the text resource, split at CRLF, CR or LF;
    /// a final line terminator does not start another line.
    /// </summary>
    public class UnparsedTextLines : UnparsedTextFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // An empty $href gives the empty sequence before any read.
            if (arguments[0].head() == null)
            {
                return EmptySequence.getInstance();
            }
            string text = readText(context, arguments).ToString();
            List<Item> lines = new List<Item>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // Consecutive terminators give empty lines; e.g. "a\n\nb" gives ("a", "", "b").
                if (text[i] == '\n' || text[i] == '\r')
                {
                    lines.Add(new StringValue(text.Substring(start, i - start)));
                    // A CR followed by LF is one terminator, so "a\r\nb" gives ("a", "b") and not
                    // an empty line between them.
                    if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    start = i + 1;
                }
            }
            // Text after the last terminator is the final line; a trailing terminator adds none,
            // and empty text gives the empty sequence.
            if (start < text.Length)
            {
                lines.Add(new StringValue(text.Substring(start)));
            }
            return SequenceExtent.makeSequenceExtent(lines);
        }
    }
}
