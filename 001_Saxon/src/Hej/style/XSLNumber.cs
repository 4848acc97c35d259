namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;

    /// <summary>xsl:number: a formatted number, the value given or the place of a node in the tree (level, count, from).</summary>
    public class XSLNumber : StyleElement
    {
        private Expression value, select, format, startAt, groupSeparator, groupSize, letterValue, ordinal, lang;
        private Pattern count, from;
        /// <summary>
        /// single applies when level is absent.
        /// </summary>
        private int level = NumberInstruction.SINGLE;
        /// <summary>
        /// Records that level was written at all, even as single, so the XTSE0975 check still sees
        /// it.
        /// </summary>
        private bool hasLevel;

        public override bool isInstruction() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                string v = att.getValue();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "value": value = makeExpression(v, att); break;
                    case "select": select = makeExpression(v, att); break;
                    case "count": count = makePattern(v, "count"); break;
                    case "from": from = makePattern(v, "from"); break;
                    case "level":
                        hasLevel = true;
                        switch (v.Trim())
                        {
                            case "single": level = NumberInstruction.SINGLE; break;
                            case "multiple": level = NumberInstruction.MULTI; break;
                            case "any": level = NumberInstruction.ANY; break;
                            default: invalidAttribute("level", "single, multiple or any"); break;
                        }
                        break;
                    case "format": format = makeAttributeValueTemplate(v, att); break;
                    case "start-at": startAt = makeAttributeValueTemplate(v, att); break;
                    case "grouping-separator": groupSeparator = makeAttributeValueTemplate(v, att); break;
                    case "grouping-size": groupSize = makeAttributeValueTemplate(v, att); break;
                    case "letter-value": letterValue = makeAttributeValueTemplate(v, att); break;
                    case "ordinal": ordinal = makeAttributeValueTemplate(v, att); break;
                    case "lang": lang = makeAttributeValueTemplate(v, att); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            // value excludes every node-numbering attribute; a written level counts even when it
            // equals the default.
            if (value != null && (select != null || count != null || from != null || hasLevel))
            {
                compileError("The value attribute of xsl:number cannot be combined with select, level, count or from", "XTSE0975");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkEmpty();
            value = typeCheck("value", value);
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // Without value, the position of the selected node, or of the context item if there is
            // no select, is computed.
            Expression numbers = value ?? new NumberInstruction(select ?? new ContextItemExpression(), level, count, from, startAt);
            // format defaults to "1": decimal numbers, joined by "." when there are several, so
            // level="multiple" giving 2 and 3 yields "2.3".
            return new ValueOf(new NumberSequenceFormatter(numbers, format ?? new StringLiteral("1"), groupSize, groupSeparator, letterValue, ordinal, lang), false, false);
        }
    }
}
