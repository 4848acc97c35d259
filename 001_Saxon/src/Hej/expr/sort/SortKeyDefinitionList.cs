namespace Saxon.Hej.expr.sort
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The sort keys of a sort, major key first, as one operand of the expression that sorts. It is not
    /// evaluated itself: the sort asks it for the comparers and for the key values of each item or tuple.
    /// </summary>
    public class SortKeyDefinitionList : Expression, IEnumerable<SortKeyDefinition>
    {
        private readonly Operand[] keys;

        public SortKeyDefinitionList(SortKeyDefinition[] keys)
        {
            this.keys = System.Array.ConvertAll(keys, k => new Operand(this, k, OperandRole.SAME_FOCUS_ACTION));
        }

        public override IEnumerable<Operand> operands() => keys;

        public IEnumerator<SortKeyDefinition> GetEnumerator()
        {
            foreach (Operand o in keys)
            {
                yield return (SortKeyDefinition)o.getChildExpression();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The comparer of each key, for one sort in the given context.</summary>
        public AtomicComparer[] makeComparators(XPathContext context)
        {
            return System.Array.ConvertAll(keys, o => ((SortKeyDefinition)o.getChildExpression()).makeComparator(context));
        }

        /// <summary>The value of each key (null where empty) for the focus and variables of the context.</summary>
        public AtomicValue[] evaluateKeys(XPathContext context)
        {
            return System.Array.ConvertAll(keys, o => (AtomicValue)o.getChildExpression().evaluateItem(context));
        }

        /// <summary>
        /// The positions of the entries in sorted order: entry i has the key values keyValues[i], compared key by
        /// key with the comparers; entries with equal keys keep their order.
        /// </summary>
        public static int[] sortOrder(IList<AtomicValue[]> keyValues, AtomicComparer[] comparers)
        {
            int[] order = Enumerable.Range(0, keyValues.Count).ToArray();
            try
            {
                System.Array.Sort(order, (x, y) =>
                {
                    int c = compareKeys(keyValues[x], keyValues[y], comparers);
                    return c != 0 ? c : x.CompareTo(y);
                });
            }
            catch (System.InvalidOperationException e) when (e.InnerException is Saxon.Hej.trans.XPathException)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return order;
        }

        /// <summary>Compare two entries' key values key by key, major key first.</summary>
        public static int compareKeys(AtomicValue[] a, AtomicValue[] b, AtomicComparer[] comparers)
        {
            for (int i = 0; i < comparers.Length; i++)
            {
                int c = comparers[i].compareAtomicValues(a[i], b[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            return 0;
        }

        public override ItemType getItemType() => BuiltInAtomicType.ANY_ATOMIC;

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        public override Expression copy(RebindingMap rebindings)
        {
            SortKeyDefinitionList copy = new SortKeyDefinitionList(System.Array.ConvertAll(keys, o => (SortKeyDefinition)o.getChildExpression().copy(rebindings)));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }

        public override string getExpressionName() => "sortKeys";
    }
}
