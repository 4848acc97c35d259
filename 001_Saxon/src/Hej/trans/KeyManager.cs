namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>
    /// The keys of a package, by name; and the finding of nodes by key value, through indexes that
    /// are built for each tree, in each execution, when first needed.
    /// </summary>
    public class KeyManager
    {
        private readonly Dictionary<StructuredQName, KeyDefinitionSet> keySets = new Dictionary<StructuredQName, KeyDefinitionSet>();
        private readonly PackageData packageData;
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<TreeInfo, Dictionary<(Controller, KeyDefinitionSet), KeyIndex>> docIndexes =
            new System.Runtime.CompilerServices.ConditionalWeakTable<TreeInfo, Dictionary<(Controller, KeyDefinitionSet), KeyIndex>>();

        public KeyManager(Configuration config, PackageData pack)
        {
            packageData = pack;
        }

        /// <summary>Add a declaration to the key of the given name; reusable says whether lookups the optimizer makes may share it.</summary>
        public void addKeyDefinition(StructuredQName keyName, KeyDefinition keydef, bool reusable, Configuration config)
        {
            if (!keySets.TryGetValue(keyName, out KeyDefinitionSet set))
            {
                keySets[keyName] = set = new KeyDefinitionSet(keyName, keySets.Count);
            }
            set.addKeyDefinition(keydef);
            set.setReusable(set.isReusable() && reusable);
        }

        /// <summary>Export each key definition: a key element (name, collation, flags c composite, r range, u reusable) holding its match pattern and use expression.</summary>
        public void exportKeys(trace.ExpressionPresenter presenter, IDictionary<Component, int> componentIdMap)
        {
            foreach (KeyDefinitionSet set in keySets.Values)
            {
                foreach (KeyDefinition k in set.getKeyDefinitions())
                {
                    presenter.startElement("key");
                    presenter.emitAttribute("name", set.getKeyName());
                    presenter.emitAttribute("coll", k.getCollationName());
                    presenter.emitAttribute("slots", k.getStackFrameMap().getNumberOfVariables().ToString());
                    presenter.emitAttribute("flags", (k.isComposite() ? "c" : "") + (k.isRangeKey() ? "r" : "") + (set.isReusable() ? "u" : ""));
                    k.getMatch().export(presenter);
                    k.getUse().export(presenter);
                    presenter.endElement();
                }
            }
        }

        /// <summary>The key of the given name, or null.</summary>
        public KeyDefinitionSet getKeyDefinitionSet(StructuredQName keyName) => keySets.TryGetValue(keyName, out KeyDefinitionSet s) ? s : null;

        /// <summary>A reusable key with a single declaration with the same pattern, use expression and collation, or null.</summary>
        public KeyDefinitionSet findKeyDefinition(Pattern finder, Expression use, string collationName)
        {
            foreach (KeyDefinitionSet set in keySets.Values)
            {
                if (set.isReusable() && set.getKeyDefinitions().Count == 1)
                {
                    KeyDefinition kd = set.getKeyDefinitions()[0];
                    if (Equals(kd.getCollationName(), collationName) && kd.getMatch().isEqual(finder) && kd.getUse().isEqual(use))
                    {
                        return set;
                    }
                }
            }
            return null;
        }

        public int getNumberOfKeyDefinitions() => keySets.Count;

        /// <summary>The index of the key for the tree, built in this execution if it has not been already.</summary>
        public KeyIndex obtainIndex(KeyDefinitionSet keySet, TreeInfo tree, XPathContext context)
        {
            Dictionary<(Controller, KeyDefinitionSet), KeyIndex> indexes = docIndexes.GetOrCreateValue(tree);
            if (!indexes.TryGetValue((context.getController(), keySet), out KeyIndex index))
            {
                indexes[(context.getController(), keySet)] = index = new KeyIndex(keySet, tree, context);
            }
            return index;
        }

        /// <summary>Discard the indexes built for a tree (after it has been updated).</summary>
        public void clearDocumentIndexes(TreeInfo tree)
        {
            docIndexes.Remove(tree);
        }

        /// <summary>The nodes of the tree that have one of the values sought (or, for a composite key, all of them), in document order without duplicates.</summary>
        public SequenceIterator selectByKey(KeyDefinitionSet keySet, TreeInfo tree, IList<AtomicValue> soughtValues, XPathContext context)
        {
            return new ListIterator.Of<NodeInfo>(obtainIndex(keySet, tree, context).get(soughtValues));
        }
    }
}
