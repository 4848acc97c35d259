namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>xsl:merge-source: the items to merge (select, from each item of for-each-item or each document of for-each-source), with their xsl:merge-key keys.</summary>
    public class XSLMergeSource : StyleElement
    {
        private string sourceName;
        private Expression forEachItem, forEachSource, select;
        private bool sortBeforeMerge;
        private string validationAtt, typeAtt;
        private int validation;
        private SchemaType schemaType;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLMerge;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                // An attribute in any namespace maps to the empty key and so reaches
                // checkUnknownAttribute.
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "name": sourceName = att.getValue().Trim(); break;
                    case "for-each-item": forEachItem = makeExpression(att.getValue(), att); break;
                    case "for-each-source": forEachSource = makeExpression(att.getValue(), att); break;
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "sort-before-merge": sortBeforeMerge = processBooleanAttribute("sort-before-merge", att.getValue()); break;
                    case "streamable": processBooleanAttribute("streamable", att.getValue()); break;
                    case "use-accumulators": break;
                    case "validation": validationAtt = att.getValue(); break;
                    case "type": typeAtt = att.getValue(); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            // Computed after the loop, so validation and type are taken together whatever their
            // order in the element.
            validation = XSLElement.validationAction(this, validationAtt, typeAtt, out schemaType);
            if (select == null)
            {
                reportAbsence("select");
            }
            // The two are mutually exclusive, but both may be absent.
            if (forEachItem != null && forEachSource != null)
            {
                compileError("for-each-item and for-each-source cannot both be present", "XTSE3195");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is XSLMerge))
            {
                compileError("xsl:merge-source must be a child of xsl:merge", "XTSE0010");
            }
            checkChildren(child => child is XSLMergeKey, "Only xsl:merge-key is allowed within xsl:merge-source");
            select = typeCheck("select", select);
        }

        public MergeInstr.MergeSource makeMergeSource(Compilation exec, ComponentDeclaration decl)
        {
            SortKeyDefinitionList keys = XSLSort.makeSortKeys(this, exec, decl);
            // With no xsl:merge-key child, the error is reported and compilation carries on with
            // an empty key list, so a MergeSource can still be built.
            if (keys == null)
            {
                compileError("xsl:merge-source must have at least one xsl:merge-key", "XTSE0010");
                keys = new SortKeyDefinitionList(new SortKeyDefinition[0]);
            }
            // With sort-before-merge the selected items are sorted by the merge keys before
            // merging; the keys are copied so the sort and the merge source each hold their own
            // definitions.
            Expression rows = sortBeforeMerge ? new SortExpression(select, (SortKeyDefinitionList)keys.copy(new RebindingMap())) : select;
            MergeInstr.MergeSource source = new MergeInstr.MergeSource(sourceName, forEachItem, forEachSource, rows, keys, getBaseURI());
            // Location, validation and type are set after construction; they are not constructor
            // arguments.
            source.location = allocateLocation();
            source.validation = validation;
            source.schemaType = schemaType;
            return source;
        }
    }
}
