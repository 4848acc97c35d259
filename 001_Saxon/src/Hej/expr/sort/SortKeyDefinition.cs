namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// One sort key: of xsl:sort, or an orderspec of an XQuery order by clause. The key expression is evaluated
    /// with the focus of the item sorted (or in the tuple, for order by); its value, atomized, is empty or one
    /// atomic value. The attributes order, case-order, lang, collation, data-type and stable are expressions
    /// (usually string literals) evaluated once per sort, in the context of the sort. Empty keys sort first
    /// (empty least) unless set otherwise, and NaN next to them.
    /// </summary>
    public class SortKeyDefinition : Expression
    {
        private const int ORDER = 0, DATA_TYPE = 1, CASE_ORDER = 2, LANG = 3, COLLATION = 4, STABLE = 5;
        private static readonly OperandRole KEY_ROLE = new OperandRole(OperandRole.HAS_SPECIAL_FOCUS_RULES, OperandUsage.ABSORPTION);
        private static readonly string UCA = "http://www.w3.org/2013/collation/UCA";

        private readonly Operand sortKey;
        private readonly Operand[] attributes = new Operand[6];
        private bool emptyLeast = true;

        public SortKeyDefinition(Expression sortKey)
        {
            this.sortKey = new Operand(this, sortKey, KEY_ROLE);
            for (int i = 0; i < attributes.Length; i++)
            {
                attributes[i] = new Operand(this, null, OperandRole.SINGLE_ATOMIC);
            }
        }

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand> { sortKey };
            list.AddRange(System.Array.FindAll(attributes, o => o.getChildExpression() != null));
            return list;
        }

        public Expression getSortKey() => sortKey.getChildExpression();

        /// <summary>"ascending" or "descending".</summary>
        public void setOrder(Expression order) => attributes[ORDER].setChildExpression(order);

        /// <summary>"text" or "number" (XSLT): the key values are compared as strings, or as xs:double values.</summary>
        public void setDataTypeExpression(Expression dataType) => attributes[DATA_TYPE].setChildExpression(dataType);

        /// <summary>"upper-first", "lower-first" or "#default".</summary>
        public void setCaseOrder(Expression caseOrder) => attributes[CASE_ORDER].setChildExpression(caseOrder);

        /// <summary>A language code choosing the collation, when no collation is given.</summary>
        public void setLanguage(Expression language) => attributes[LANG].setChildExpression(language);

        /// <summary>The collation URI; absent, the default collation of the static context is used.</summary>
        public void setCollationNameExpression(Expression collationName) => attributes[COLLATION].setChildExpression(collationName);

        /// <summary>"yes" or "no"; every sort here is stable, so "no" changes nothing.</summary>
        public void setStable(Expression stable) => attributes[STABLE].setChildExpression(stable);

        /// <summary>True (the default) to sort empty keys before all others, false after all others (empty greatest).</summary>
        public void setEmptyLeast(bool emptyLeast)
        {
            this.emptyLeast = emptyLeast;
        }

        /// <summary>Type-check the key with the focus it is given (that of the items sorted, or of the tuples), then the attributes.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            sortKey.typeCheck(visitor, contextInfo);
            typeCheckChildren(visitor, contextInfo);
            return this;
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            sortKey.optimize(visitor, contextInfo);
            optimizeChildren(visitor, contextInfo);
            return this;
        }

        /// <summary>The dependencies include those of the key on the focus: the parent decides what focus that is.</summary>
        public override int computeDependencies() => base.computeDependencies() | getSortKey().getDependencies();

        public override ItemType getItemType() => getSortKey().getItemType().getAtomizedItemType();

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_ONE;

        /// <summary>The key value for the focus of the context: empty (null) or one atomic value, XPTY0004 for more.</summary>
        public override Item evaluateItem(XPathContext context)
        {
            return Atomizer.atomizeSingle(getSortKey(), this, "a sort key", context);
        }

        /// <summary>
        /// The comparer of key values for one sort, from the attributes evaluated in the given context: it takes
        /// null for an empty key, and orders by the collation, data type, order and empty order of the key.
        /// </summary>
        public AtomicComparer makeComparator(XPathContext context)
        {
            string order = attribute(ORDER, context) ?? "ascending";
            string dataType = attribute(DATA_TYPE, context);
            string caseOrder = attribute(CASE_ORDER, context) ?? "#default";
            string lang = attribute(LANG, context);
            string collationName = attribute(COLLATION, context) ?? (lang == null && caseOrder == "#default" ? getRetainedStaticContext()?.getDefaultCollationName() : null);
            if (order != "ascending" && order != "descending" || dataType != null && dataType != "text" && dataType != "number"
                || caseOrder != "#default" && caseOrder != "upper-first" && caseOrder != "lower-first")
            {
                throw new XPathException("Invalid order, data-type or case-order of a sort key: " + order + ", " + dataType + ", " + caseOrder, "XTDE0030", getLocation());
            }
            // without a collation, lang and case-order choose a UCA collation
            string uri = collationName ?? (lang == null && caseOrder == "#default" ? null
                : UCA + "?lang=" + lang + (caseOrder == "#default" ? "" : ";caseFirst=" + caseOrder.Replace("-first", "")));
            StringCollator collator = context.getConfiguration().getCollation(uri);
            if (collator == null)
            {
                throw new XPathException("Unknown collation " + uri, "XTDE1035", getLocation());
            }
            if (caseOrder != "#default" && collationName != null)
            {
                collator = CaseFirstCollator.makeCaseOrderedCollator(uri, collator, caseOrder);
            }
            AtomicComparer comparer = new KeyComparer(dataType == "number" ? NumericComparer11.getInstance()
                : new GenericAtomicComparer(collator, ValueComparison.LANGUAGE_VERSION, context), collator, dataType, emptyLeast);
            return order == "descending" ? new DescendingComparer(comparer) : comparer;
        }

        private string attribute(int which, XPathContext context)
        {
            Expression e = attributes[which].getChildExpression();
            return e?.evaluateAsString(context).ToString().Trim();
        }

        public override Expression copy(RebindingMap rebindings)
        {
            SortKeyDefinition copy = new SortKeyDefinition(getSortKey().copy(rebindings));
            for (int i = 0; i < attributes.Length; i++)
            {
                copy.attributes[i].setChildExpression(attributes[i].getChildExpression()?.copy(rebindings));
            }
            copy.emptyLeast = emptyLeast;
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }

        public override string getExpressionName() => "sortKey";

        private static readonly string[] attributeRoles = { "order", "dataType", "caseOrder", "lang", "collation", "stable" };

        /// <summary>Export the key expression, then each attribute given (with its name as role); flag g for empty greatest.</summary>
        public override void export(trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.emitAttribute("flags", emptyLeast ? "" : "g");
            getSortKey().export(@out);
            for (int i = 0; i < attributes.Length; i++)
            {
                if (attributes[i].getChildExpression() != null)
                {
                    @out.setChildRole(attributeRoles[i]);
                    attributes[i].getChildExpression().export(@out);
                }
            }
            @out.endElement();
        }

        /// <summary>Set an attribute by the role it is exported with.</summary>
        public void setAttribute(string role, Expression value) => attributes[System.Array.IndexOf(attributeRoles, role)].setChildExpression(value);

        /// <summary>
        /// Orders key values, null (empty) and NaN before all others (empty least) or after all others, empty
        /// outermost; other values by the base comparer, or as strings by the collation for data-type "text".
        /// With data-type "number" the base comparer puts NaN (and what is no number) first.
        /// </summary>
        private sealed class KeyComparer : AtomicComparer
        {
            private readonly AtomicComparer baseComparer;
            private readonly StringCollator collator;
            private readonly string dataType;
            private readonly bool emptyLeast;

            internal KeyComparer(AtomicComparer baseComparer, StringCollator collator, string dataType, bool emptyLeast)
            {
                this.baseComparer = baseComparer;
                this.collator = collator;
                this.dataType = dataType;
                this.emptyLeast = emptyLeast;
            }

            public StringCollator getCollator() => collator;

            private int rank(AtomicValue v)
            {
                int r = v == null ? 2 : dataType == null && v is NumericValue n && n.isNaN() ? 1 : 0;
                return emptyLeast ? -r : r;
            }

            public int compareAtomicValues(AtomicValue a, AtomicValue b)
            {
                int ra = rank(a), rb = rank(b);
                if (ra != rb || a == null || b == null)
                {
                    return ra.CompareTo(rb);
                }
                return dataType == "text" ? collator.compareStrings(a.getUnicodeStringValue(), b.getUnicodeStringValue()) : baseComparer.compareAtomicValues(a, b);
            }

            public bool comparesEqual(AtomicValue a, AtomicValue b) => compareAtomicValues(a, b) == 0;

            public string save() => (emptyLeast ? "EL|" : "EG|") + dataType + "|" + baseComparer.save();

            public AtomicComparer provideContext(XPathContext context) =>
                new KeyComparer(baseComparer.provideContext(context), collator, dataType, emptyLeast);
        }
    }
}
