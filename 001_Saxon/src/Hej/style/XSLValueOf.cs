namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:value-of: a text node holding the atomized value of the select expression (or content), items joined by the separator.</summary>
    public class XSLValueOf : StyleElement
    {
        private Expression select;
        private Expression separator;
        private bool disable;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        public Expression getSelectExpression() => select;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                // An attribute in any namespace maps to the empty name and so reaches
                // checkUnknownAttribute.
                switch (name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "")
                {
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "separator": separator = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "disable-output-escaping": disable = processBooleanAttribute("disable-output-escaping", att.getValue()); break;
                    default: checkUnknownAttribute(name); break;
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // select and content are mutually exclusive (XTSE0870).
            checkNoSelectAndContent(select, "XTSE0870");
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // When a separator is given, every item is joined even in 1.0 mode; the first-item
            // rule applies only without one.
            if (select != null && separator == null && xPath10ModeIsEnabled())
            {
                // backwards compatible behaviour: only the first item is output
                select = FirstItemExpression.makeFirstItemExpression(select);
            }
            return new ValueOf(makeSimpleContent(select, separator, exec, decl), disable, false);
        }
    }
}
