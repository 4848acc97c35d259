namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// xsl:merge: the items of several merge sources, each already in the order of its merge keys,
    /// are merged into one sequence in key order, and the merge action is evaluated once for each
    /// group of items with equal keys (current-merge-group(), current-merge-key()).
    /// </summary>
    public class MergeInstr : Instruction
    {
        /// <summary>An xsl:merge-source: where its items come from, and their merge keys.</summary>
        public class MergeSource
        {
            private Operand forEachItem;
            private Operand forEachSource;
            private Operand rowSelect;
            private Operand mergeKeys;
            /// <summary>
            /// Operands need their parent, which does not exist yet when the source is built, so
            /// the expressions wait here until attach.
            /// </summary>
            private readonly Expression[] pending;
            internal string sourceName;
            public int validation = Validation.STRIP;
            public SchemaType schemaType;
            public ISet<Accumulator> accumulators;
            public string baseURI;
            public Location location;
            public bool streamable;
            public object invertedAction;

            /// <summary>A merge source: the items selected by rowSelect, from each item of forEachItem, each document named by forEachSource, or the context item.</summary>
            public MergeSource(string name, Expression forEachItem, Expression forEachSource, Expression rowSelect, SortKeyDefinitionList keys, string baseURI)
            {
                sourceName = name;
                // The order forEachItem, forEachSource, rowSelect, keys must match the indexes
                // read in attach.
                pending = new Expression[] { forEachItem, forEachSource, rowSelect, keys };
                this.baseURI = baseURI;
            }

            /// <summary>
            /// Called once by the MergeInstr constructor. Until then, getRowSelect, setRowSelect
            /// and getMergeKeyDefinitionSet fail because their operands are null.
            /// </summary>
            internal void attach(MergeInstr parent)
            {
                // forEachItem and forEachSource are optional. rowSelect and the keys are always
                // present.
                forEachItem = pending[0] == null ? null : new Operand(parent, pending[0], OperandRole.INSPECT);
                forEachSource = pending[1] == null ? null : new Operand(parent, pending[1], OperandRole.INSPECT);
                rowSelect = new Operand(parent, pending[2], OperandRole.FOCUS_CONTROLLING_SELECT);
                mergeKeys = new Operand(parent, pending[3], OperandRole.FOCUS_CONTROLLED_ACTION);
            }

            public string getSourceName() => sourceName;

            public Expression getForEachItem() => forEachItem?.getChildExpression();

            public Expression getForEachSource() => forEachSource?.getChildExpression();

            public Expression getRowSelect() => rowSelect.getChildExpression();

            public void setRowSelect(Expression select)
            {
                rowSelect.setChildExpression(select);
            }

            public SortKeyDefinitionList getMergeKeyDefinitionSet() => (SortKeyDefinitionList)mergeKeys.getChildExpression();

            internal IEnumerable<Operand> operands()
            {
                if (forEachItem != null) yield return forEachItem;
                if (forEachSource != null) yield return forEachSource;
                yield return rowSelect;
                yield return mergeKeys;
            }
        }

        /// <summary>A row of a merge source, with the name of the source and the values of its merge keys.</summary>
        public sealed class ItemWithMergeKeys
        {
            public readonly Item item;
            public readonly string sourceName;
            public readonly AtomicValue[] keys;

            public ItemWithMergeKeys(Item item, string sourceName, AtomicValue[] keys)
            {
                this.item = item;
                this.sourceName = sourceName;
                this.keys = keys;
            }
        }

        /// <summary>Maps a row of a merge source (the context item of the given context) to an ObjectValue holding it as an ItemWithMergeKeys.</summary>
        public class MergeKeyMappingFunction
        {
            private readonly XPathContext keyContext;
            private readonly MergeSource source;

            /// <param name="keyContext">the context whose focus is on the rows, in which the merge keys are evaluated</param>
            public MergeKeyMappingFunction(XPathContext keyContext, MergeSource source)
            {
                this.keyContext = keyContext;
                this.source = source;
            }

            /// <summary>
            /// The keys are evaluated in keyContext. readSource passes the same context whose focus
            /// tracks the rows, so the keys belong to the current row.
            /// </summary>
            public SequenceIterator map(XPathContext context) => SingletonIterator.makeIterator(new ObjectValue<ItemWithMergeKeys>(
                new ItemWithMergeKeys(context.getContextItem(), source.getSourceName(), source.getMergeKeyDefinitionSet().evaluateKeys(keyContext))));
        }

        private readonly MergeSource[] mergeSources;
        private readonly Operand actionOp;

        public MergeInstr(MergeSource[] sources, Expression action)
        {
            mergeSources = sources;
            foreach (MergeSource s in sources)
            {
                s.attach(this);
            }
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
        }

        public override string getExpressionName() => "merge";

        public override string getStreamerName() => "MergeInstr";

        public IList<MergeSource> getMergeSources() => mergeSources;

        public Expression getAction() => actionOp.getChildExpression();

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            foreach (MergeSource s in mergeSources)
            {
                list.AddRange(s.operands());
            }
            list.Add(actionOp);
            return list;
        }

        public override ItemType getItemType() => getAction().getItemType();

        /// <summary>The rows of a source with their key values, checked to be in key order (XTDE2220).</summary>
        private void readSource(MergeSource source, XPathContext context, AtomicComparer[] comparers,
            List<Item> items, List<string> names, List<AtomicValue[]> keyValues)
        {
            List<Item> anchors = new List<Item>();
            // When both are present, forEachItem is used and forEachSource is ignored.
            if (source.getForEachItem() != null || source.getForEachSource() != null)
            {
                SequenceIterator iter = (source.getForEachItem() ?? source.getForEachSource()).iterate(context);
                for (Item a; (a = iter.next()) != null;)
                {
                    // For for-each-source, each item's string value is a document URI resolved
                    // against baseURI and read with the source's validation and type.
                    anchors.Add(source.getForEachItem() != null ? a
                        : SourceDocument.readDocument(a.getStringValue(), source.baseURI, new ParseOptions().withSchemaValidationMode(source.validation)
                            .withTopLevelType(source.schemaType).withSchema(getRetainedStaticContext()?.getImportedSchema()), context, getLocation()));
                }
            }
            else
            {
                // Without for-each, the context item is the only anchor. It may be null, leaving
                // row-select with no focus.
                anchors.Add(context.getContextItem());
            }
            foreach (Item anchor in anchors)
            {
                // c puts the anchor in focus for row-select. c2 tracks the rows so each row's keys
                // are evaluated with that row as context.
                XPathContextMinor c = context.newMinorContext();
                c.setCurrentIterator(anchor == null ? null : new ManualIterator(anchor));
                XPathContextMinor c2 = c.newMinorContext();
                c2.trackFocus(source.getRowSelect().iterate(c));
                SequenceIterator rows = new ContextMappingIterator(new MergeKeyMappingFunction(c2, source).map, c2);
                AtomicValue[] previous = null;
                for (Item row; (row = rows.next()) != null;)
                {
                    ItemWithMergeKeys r = ((ObjectValue<ItemWithMergeKeys>)row).getObject();
                    // Order is checked per anchor, since previous restarts for each one. Equal
                    // keys are allowed. For example, keys 1, 3, 2 fail at 2, but 1, 3 followed by
                    // another anchor's 2 passes.
                    if (previous != null && SortKeyDefinitionList.compareKeys(previous, r.keys, comparers) > 0)
                    {
                        throw new XPathException("The input to merge source " + source.getSourceName() + " is not in merge key order", "XTDE2220", getLocation());
                    }
                    items.Add(r.item);
                    names.Add(r.sourceName);
                    keyValues.Add(r.keys);
                    previous = r.keys;
                }
            }
        }

        /// <summary>The groups of the merged sequence.</summary>
        public MergeGroupingIterator getGroupIterator(XPathContext context)
        {
            // The comparers come from the first source only, so every source's keys are compared
            // by its definitions.
            AtomicComparer[] comparers = mergeSources[0].getMergeKeyDefinitionSet().makeComparators(context);
            List<Item> items = new List<Item>();
            List<string> names = new List<string>();
            List<AtomicValue[]> keyValues = new List<AtomicValue[]>();
            foreach (MergeSource source in mergeSources)
            {
                // Every source is read in full before the first group. items, names and keyValues
                // are parallel lists indexed alike.
                readSource(source, context, comparers, items, names, keyValues);
            }
            MergeGroupingIterator groups = new MergeGroupingIterator();
            AtomicValue[] previous = null;
            foreach (int i in SortKeyDefinitionList.sortOrder(keyValues, comparers))
            {
                // A group starts whenever a row's keys differ from the previous row's. For
                // example, keys 1, 1, 2 give groups {1, 1} and {2}.
                bool start = previous == null || SortKeyDefinitionList.compareKeys(previous, keyValues[i], comparers) != 0;
                // Null key values are dropped from the key recorded for the group.
                groups.add(items[i], names[i], new AtomicArray(System.Array.FindAll(keyValues[i], v => v != null)), start);
                previous = keyValues[i];
            }
            return groups;
        }

        public override void process(Outputter output, XPathContext context)
        {
            MergeGroupingIterator groups = getGroupIterator(context);
            XPathContextMajor c2 = context.newContext();
            FocusIterator focus = c2.trackFocus(groups);
            // The grouping iterator is both the focus and the current merge group iterator,
            // serving current-merge-group() and current-merge-key().
            c2.setCurrentMergeGroupIterator(groups);
            // The merge action runs with no current template rule.
            c2.setCurrentTemplateRule(null);
            while (focus.next() != null)
            {
                getAction().process(output, c2);
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            MergeSource[] sources = System.Array.ConvertAll(mergeSources, s =>
            {
                MergeSource m = new MergeSource(s.sourceName, s.getForEachItem()?.copy(rebindings), s.getForEachSource()?.copy(rebindings),
                    s.getRowSelect().copy(rebindings), (SortKeyDefinitionList)s.getMergeKeyDefinitionSet().copy(rebindings), s.baseURI);
                // Settings outside the constructor are copied one by one. The accumulator set and
                // schema type are shared, not duplicated.
                m.validation = s.validation;
                m.schemaType = s.schemaType;
                m.accumulators = s.accumulators;
                m.location = s.location;
                return m;
            });
            MergeInstr copy = new MergeInstr(sources, getAction().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }
    }
}
