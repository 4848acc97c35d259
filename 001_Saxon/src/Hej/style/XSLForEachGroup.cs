namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:for-each-group: the selected items are grouped by one of group-by, group-adjacent, group-starting-with or group-ending-with.</summary>
    public class XSLForEachGroup : StyleElement
    {
        private Expression select;
        private Expression key;
        /// <summary>
        /// Stays -1 until a grouping attribute is read. It is still -1 after the loop only if none
        /// was present, and that case is reported below.
        /// </summary>
        private int algorithm = -1;
        private bool composite;
        private string collationName;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            // Counts the grouping attributes so that zero, or two or more, raise XTSE1080. When
            // several are present, key and algorithm hold the last one read.
            int groupings = 0;
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                string value = att.getValue();
                // An attribute in any namespace maps to the empty string, so it falls through to
                // checkUnknownAttribute.
                switch (name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "")
                {
                    case "select": select = makeExpression(value, att); break;
                    case "group-by": key = makeExpression(value, att); algorithm = ForEachGroup.GROUP_BY; groupings++; break;
                    case "group-adjacent": key = makeExpression(value, att); algorithm = ForEachGroup.GROUP_ADJACENT; groupings++; break;
                    case "group-starting-with": key = makePattern(value, "group-starting-with"); algorithm = ForEachGroup.GROUP_STARTING; groupings++; break;
                    case "group-ending-with": key = makePattern(value, "group-ending-with"); algorithm = ForEachGroup.GROUP_ENDING; groupings++; break;
                    case "composite": composite = processBooleanAttribute("composite", value); break;
                    case "collation": collationName = value.Trim(); break;
                    default: checkUnknownAttribute(name); break;
                }
            }
            if (select == null)
            {
                reportAbsence("select");
            }
            if (groupings != 1)
            {
                compileError("Exactly one of group-by, group-adjacent, group-starting-with and group-ending-with must be present", "XTSE1080");
            }
            // If no grouping attribute was given, algorithm is -1 here. A collation or composite
            // attribute then raises XTSE1090 as well as XTSE1080.
            if ((collationName != null || composite) && algorithm != ForEachGroup.GROUP_BY && algorithm != ForEachGroup.GROUP_ADJACENT)
            {
                compileError("The collation and composite attributes are allowed only with group-by or group-adjacent", "XTSE1090");
            }
        }

        /// <summary>Check that any xsl:sort children of the element come before its other content (XTSE0010).</summary>
        public static void checkSortComesFirst(StyleElement element)
        {
            // Set by the first child that is not xsl:sort and never reset. From then on, every
            // xsl:sort child is reported, each on the xsl:sort itself.
            bool content = false;
            foreach (NodeInfo child in element.children())
            {
                if (child is XSLSort s && content)
                {
                    s.compileError("xsl:sort must come before other content", "XTSE0010");
                }
                content |= !(child is XSLSort);
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // Sort order is checked before type checking, so a misplaced xsl:sort is reported even
            // if select or the key also fails.
            checkSortComesFirst(this);
            select = typeCheck("select", select);
            key = typeCheck("group", key);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // A relative collation URI is resolved against the base URI. If that resolution yields
            // null, the name is used exactly as written.
            string collation = collationName == null ? getDefaultCollationName()
                : Saxon.Callbacks.DirectResourceResolver.makeAbsolute(collationName, getBaseURI())?.ToString() ?? collationName;
            lib.StringCollator collator = getConfiguration().getCollation(collation);
            // An unknown collation is reported as XTDE1110, but compilation goes on and passes a
            // null collator to ForEachGroup.
            if (collator == null)
            {
                compileError("Unknown collation " + collation, "XTDE1110");
            }
            ForEachGroup feg = new ForEachGroup(select, compileSequenceConstructor(exec, decl, false), algorithm, key, collator, null);
            feg.setComposite(composite);
            // The sort keys come from the xsl:sort children, which checkSortComesFirst has placed
            // at the front.
            feg.setSortKeyDefinitions(XSLSort.makeSortKeys(this, exec, decl));
            return feg;
        }
    }
}
