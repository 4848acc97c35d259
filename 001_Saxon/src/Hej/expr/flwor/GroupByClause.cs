namespace Saxon.Hej.expr.flwor
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// group by $k, ...: reads all the tuples and delivers one per group of tuples whose grouping keys (the
    /// atomized values of the grouping variables, each empty or one value) are pairwise deep-equal under the
    /// key's collation, groups in order of first appearance. In the tuple of a group each grouping variable is
    /// bound to its key, and each other variable to the concatenation of its values in the group's tuples.
    /// Each variable before the clause is paired with the new variable that holds it after.
    /// </summary>
    public class GroupByClause : Clause
    {
        private readonly List<LocalVariableBinding> keysBefore = new List<LocalVariableBinding>();
        private readonly List<LocalVariableBinding> keysAfter = new List<LocalVariableBinding>();
        private readonly List<StringCollator> collators = new List<StringCollator>();
        private readonly List<LocalVariableBinding> retainedBefore = new List<LocalVariableBinding>();
        private readonly List<LocalVariableBinding> retainedAfter = new List<LocalVariableBinding>();

        /// <summary>Add a grouping key: the value of <paramref name="before"/>, compared under the collator (null: codepoints), held by <paramref name="after"/>.</summary>
        public void addGroupingVariable(LocalVariableBinding before, LocalVariableBinding after, StringCollator collator)
        {
            keysBefore.Add(before);
            keysAfter.Add(after);
            collators.Add(collator ?? CodepointCollator.getInstance());
        }

        /// <summary>Add a variable that is not a grouping variable: <paramref name="after"/> holds its values in a group.</summary>
        public void addRetainedVariable(LocalVariableBinding before, LocalVariableBinding after)
        {
            retainedBefore.Add(before);
            retainedAfter.Add(after);
        }

        public override LocalVariableBinding[] getRangeVariables()
        {
            List<LocalVariableBinding> all = new List<LocalVariableBinding>(keysAfter);
            all.AddRange(retainedAfter);
            return all.ToArray();
        }

        public override string getClauseName() => "group by";

        public override TuplePull getPullStream(TuplePull source, XPathContext context) => new Pull(this, source);

        public override Clause copy(RebindingMap rebindings)
        {
            GroupByClause copy = new GroupByClause();
            LocalVariableBinding rebound(LocalVariableBinding b) => (LocalVariableBinding)(rebindings.get(b) ?? b);
            for (int i = 0; i < keysBefore.Count; i++)
            {
                copy.addGroupingVariable(rebound(keysBefore[i]), copyBinding(keysAfter[i], rebindings), collators[i]);
            }
            for (int i = 0; i < retainedBefore.Count; i++)
            {
                copy.addRetainedVariable(rebound(retainedBefore[i]), copyBinding(retainedAfter[i], rebindings));
            }
            return copy;
        }

        /// <summary>The atomized value of a grouping variable: null if empty, XPTY0004 if more than one value.</summary>
        private static AtomicValue atomizeKey(Sequence value, LocalVariableBinding variable)
        {
            AtomicValue result = null;
            SequenceIterator iter = value.iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                foreach (AtomicValue v in item.atomize())
                {
                    if (result != null)
                    {
                        throw new XPathException("The grouping key $" + variable.getVariableQName().getDisplayName() + " has more than one value", "XPTY0004").asTypeError();
                    }
                    result = v;
                }
            }
            return result;
        }

        private sealed class Group
        {
            internal AtomicValue[] keys;
            internal List<Item>[] values;
        }

        private sealed class Pull : TuplePull
        {
            private readonly GroupByClause clause;
            private readonly TuplePull source;
            private List<Group> groups;
            private int next;

            internal Pull(GroupByClause clause, TuplePull source)
            {
                this.clause = clause;
                this.source = source;
            }

            public override bool nextTuple(XPathContext context)
            {
                if (groups == null)
                {
                    readGroups(context);
                }
                if (next == groups.Count)
                {
                    return false;
                }
                Group g = groups[next++];
                for (int i = 0; i < g.keys.Length; i++)
                {
                    context.setLocalVariable(clause.keysAfter[i].getLocalSlotNumber(), (Sequence)g.keys[i] ?? EmptySequence.INSTANCE);
                }
                for (int i = 0; i < g.values.Length; i++)
                {
                    context.setLocalVariable(clause.retainedAfter[i].getLocalSlotNumber(), SequenceExtent.makeSequenceExtent(g.values[i]));
                }
                return true;
            }

            private void readGroups(XPathContext context)
            {
                groups = new List<Group>();
                Dictionary<CompositeAtomicKey, Group> index = new Dictionary<CompositeAtomicKey, Group>();
                int timezone = context.getImplicitTimezone();
                int n = clause.keysBefore.Count;
                while (source.nextTuple(context))
                {
                    AtomicValue[] keys = new AtomicValue[n];
                    List<AtomicMatchKey> matchKeys = new List<AtomicMatchKey>(n);
                    for (int i = 0; i < n; i++)
                    {
                        LocalVariableBinding v = clause.keysBefore[i];
                        AtomicValue key = keys[i] = atomizeKey(context.evaluateLocalVariable(v.getLocalSlotNumber()), v);
                        matchKeys.Add(key == null ? null : key.isNaN() ? AtomicSortComparer.COLLATION_KEY_NaN
                            : key.getXPathMatchKey(clause.collators[i], timezone, ValueComparison.LANGUAGE_VERSION));
                    }
                    CompositeAtomicKey groupKey = new CompositeAtomicKey(matchKeys);
                    if (!index.TryGetValue(groupKey, out Group g))
                    {
                        g = new Group { keys = keys, values = new List<Item>[clause.retainedBefore.Count] };
                        for (int i = 0; i < g.values.Length; i++)
                        {
                            g.values[i] = new List<Item>();
                        }
                        index[groupKey] = g;
                        groups.Add(g);
                    }
                    for (int i = 0; i < g.values.Length; i++)
                    {
                        SequenceIterator iter = context.evaluateLocalVariable(clause.retainedBefore[i].getLocalSlotNumber()).iterate();
                        for (Item item; (item = iter.next()) != null;)
                        {
                            g.values[i].Add(item);
                        }
                    }
                }
            }
        }
    }
}
