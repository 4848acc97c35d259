namespace Saxon.Hej.style
{
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;

    /// <summary>An xsl:sort element: one sort key of the enclosing apply-templates, for-each, for-each-group or perform-sort.</summary>
    public class XSLSort : StyleElement
    {
        private Expression select;
        private Expression order, dataType, caseOrder, lang, collation, stable;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool isPermittedChild(StyleElement parent) =>
            parent is XSLApplyTemplates || parent is XSLForEach || parent is XSLForEachGroup || parent is XSLPerformSort;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                // An attribute in any namespace maps to "" and reaches the default branch.
                switch (name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "")
                {
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "order": order = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "data-type": dataType = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "case-order": caseOrder = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "lang": lang = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "collation": collation = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "stable": stable = makeAttributeValueTemplate(att.getValue(), att); break;
                    default: checkUnknownAttribute(name); break;
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // The parent is checked here as well, because only at this point is the element's
            // actual parent known.
            if (!(getParent() is StyleElement p && isPermittedChild(p)))
            {
                compileError("xsl:sort is not allowed here", "XTSE0010");
            }
            checkNoSelectAndContent(select, "XTSE1015");
            // Any preceding xsl:sort sibling means this is not the first key, and only the first
            // key may carry stable.
            if (stable != null && getPreviousSibling() is XSLSort)
            {
                compileError("The stable attribute is allowed only on the first xsl:sort", "XTSE1017");
            }
            select = typeCheck("select", select);
        }

        /// <summary>The sort key this element defines.</summary>
        public SortKeyDefinition getSortKeyDefinition(Compilation exec, ComponentDeclaration decl)
        {
            // Key precedence is the select attribute, then the content, then the context item
            // itself, so each item is sorted by its own value.
            Expression key = select ?? (hasChildNodes() ? compileSequenceConstructor(exec, decl, false) : new ContextItemExpression());
            SortKeyDefinition sk = new SortKeyDefinition(key);
            sk.setLocation(allocateLocation());
            // Only attributes that are present are set, so absent ones keep the defaults of
            // SortKeyDefinition.
            if (order != null) sk.setOrder(order);
            if (dataType != null) sk.setDataTypeExpression(dataType);
            if (caseOrder != null) sk.setCaseOrder(caseOrder);
            if (lang != null) sk.setLanguage(lang);
            if (collation != null) sk.setCollationNameExpression(collation);
            if (stable != null) sk.setStable(stable);
            sk.setRetainedStaticContext(makeRetainedStaticContext());
            return sk;
        }

        /// <summary>The sort keys of the xsl:sort children of an element, or null if it has none.</summary>
        public static SortKeyDefinitionList makeSortKeys(StyleElement parent, Compilation exec, ComponentDeclaration decl)
        {
            // Keys follow the document order of the xsl:sort children, so the first child is the
            // major key.
            SortKeyDefinition[] keys = parent.children().OfType<XSLSort>().Select(s => s.getSortKeyDefinition(exec, decl)).ToArray();
            // Null rather than an empty list tells callers that there is nothing to sort.
            return keys.Length == 0 ? null : new SortKeyDefinitionList(keys);
        }

        /// <summary>The select expression sorted by the xsl:sort children of the element, or unchanged if it has none.</summary>
        public static Expression makeSortedSequence(StyleElement parent, Expression select, Compilation exec, ComponentDeclaration decl) =>
            makeSortKeys(parent, exec, decl) is SortKeyDefinitionList keys ? new SortExpression(select, keys) : select;
    }
}
