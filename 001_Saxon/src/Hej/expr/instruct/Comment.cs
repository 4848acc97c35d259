namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>xsl:comment: constructs a comment node; "--" and a final "-" are separated by a space so that the comment is well-formed.</summary>
    public class Comment : SimpleNodeConstructor
    {
        public Comment(Expression select) : base(select)
        {
        }

        public override string getExpressionName() => "comment";

        public override string getStreamerName() => "SimpleNodeConstructor";

        public override int getNodeKind() => Type.COMMENT;

        protected override UnicodeString checkContent(UnicodeString data, XPathContext context) => checkContentXSLT(data);

        /// <summary>The comment content made well-formed by the XSLT rules.</summary>
        public static UnicodeString checkContentXSLT(UnicodeString data)
        {
            string s = data.ToString();
            // A single Replace pass can leave new "--" pairs, so it repeats until none remain;
            // "---" becomes "- --" after one pass and "- - -" after the second.
            while (s.Contains("--"))
            {
                s = s.Replace("--", "- -");
            }
            // A trailing "-" would run into the closing "-->" and make a "--", so a space is
            // appended.
            if (s.EndsWith("-"))
            {
                s += " ";
            }
            return StringView.of(s);
        }

        public override void processValue(UnicodeString value, Outputter output, XPathContext context)
        {
            output.comment(value, getLocation(), ReceiverOption.NONE);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Comment c = new Comment(getSelect().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
