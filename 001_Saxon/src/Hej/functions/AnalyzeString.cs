namespace Saxon.Hej.functions
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.regex;
    using Saxon.Hej.str;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:analyze-string: a new parentless fn:analyze-string-result element holding the input split into
    /// fn:non-match and fn:match elements, each captured group of a match wrapped in a fn:group element with its number in @nr.
    /// </summary>
    public class AnalyzeString : RegexFunction
    {
        /// <summary>
        /// Answers false, so a regular expression that matches a zero-length string is not allowed
        /// by this function.
        /// </summary>
        protected internal override bool allowRegexMatchingEmptyString() => false;

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // Argument 1 is the pattern and argument 2 the flags.
            RegexIterator iter = getRegularExpression(arguments, 1, 2).analyze(stringArg(arguments[0]));
            // The result is a new tree carrying the function's static base URI.
            Builder builder = context.getController().makeBuilder();
            builder.setBaseURI(getStaticBaseUriString());
            ComplexContentOutputter output = new ComplexContentOutputter(builder);
            // The outputter is opened before the first element and closed after the last one, so
            // the tree is complete before getCurrentRoot() is called.
            output.open();
            start(output, "analyze-string-result");
            for (StringValue s; (s = iter.next()) != null;)
            {
                // Each step yields either a match or a non-match; the shared endElement below
                // closes whichever element was opened.
                if (iter.isMatching())
                {
                    start(output, "match");
                    // The handler writes the match's text, with each captured group wrapped in its
                    // own group element.
                    iter.processMatchingSubstring(new GroupWriter(output));
                }
                else
                {
                    start(output, "non-match");
                    output.characters(s.getUnicodeStringValue(), Loc.NONE, 0);
                }
                output.endElement();
            }
            output.endElement();
            output.close();
            return builder.getCurrentRoot();
        }

        private static void start(ComplexContentOutputter output, string localName)
        {
            // Elements are created in the fn namespace with an empty prefix and the untyped
            // annotation.
            output.startElement(new FingerprintedQName("", NamespaceUri.FN, localName), Untyped.INSTANCE, Loc.NONE, 0);
        }

        private sealed class GroupWriter : RegexMatchHandler
        {
            private readonly ComplexContentOutputter output;

            public GroupWriter(ComplexContentOutputter output)
            {
                this.output = output;
            }

            public void characters(UnicodeString s) => output.characters(s, Loc.NONE, 0);

            public void onGroupStart(int groupNumber)
            {
                start(output, "group");
                // nr holds the group number as decimal text, annotated xs:untypedAtomic.
                output.attribute(new NoNamespaceName("nr"), BuiltInAtomicType.UNTYPED_ATOMIC, groupNumber.ToString(), Loc.NONE, 0);
            }

            /// <summary>
            /// The end of a group just closes the element opened at its start.
            /// </summary>
            public void onGroupEnd(int groupNumber) => output.endElement();
        }
    }
}
