using Saxon.Hej.expr.elab;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Saxon.Hej.expr.parser;

namespace Saxon.Eej.ee.optim {
    /**
     * An indexed value is an immutable list of items on which
     * it is possible to search relatively fast on the basis of typed values.
     * Generally used for an expression like $doc/a/b[@c=23], we can create an
     * internal index mapping values to the set of nodes having that value, and
     * refer to this index on subsequent calls.
     * <p>This version of SearchableValue works with lists of objects (generally nodes),
     * together with a multi-attribute index that can maintain several indexes over the same values</p>
     */
    public class IndexedValue : SearchableValue
    {

        /// <summary>
        /// This set is built lazily on the first containsNode call and reused afterwards.
        /// </summary>
        private ISet<NodeInfo> distinctNodes        = null;
        /// <summary>
        /// The two lists are parallel: the entry at position i is the index built for the
        /// expression at position i, and several expressions can share one index.
        /// </summary>
        private readonly IList<Expression> indexedExpressions = new List<Expression>(3);
        private readonly IList<MultiIndex> indexes = new List<MultiIndex>(3);

        /**
         * Create an object containing a nonempty set of items to be indexed and searched.
         *
         * @param array the items, which will usually be nodes
         * @param end   the size of the array
         */

        internal IndexedValue(Item[] array, int end)
        {
            value = array;
            this.end = end;
        }

        /**
         * Search the sequence for items whose typed value matches the search value
         *
         * @param use               expression providing the value to be matched against the index: only used if
         *                          the index doesn't already exist and has to be built
         * @param values            The atomic values to search for
         * @param convertUntypedToOther manages untyped atomic type conversion
         * @param comparer          comparer for collation, and atomic comparers, allows dynamic context
         * @param context           runtime dynamic evaluation context
         * @param specVersion       specification version (1 or 2)
         * @return an unordered iteration over the items that match, or null if the index has not been
         * built because there are too few entries or the entries are of the wrong type.
         */

        public override SequenceIterator findItems(
            Expression use, SequenceIterator values, bool convertUntypedToOther,
            AtomicComparer comparer, XPathContext context, int specVersion) {
            MultiIndex mapEntry = null;
            // The lists are read and extended under the lock, because one value can be shared by
            // many evaluations.
            lock (this) {
                for (int i = 0; i < indexedExpressions.Count; i++) {
                    // The first pass compares by reference, which is the cheap case of the same
                    // expression object asking again.
                    if (indexedExpressions[i] == use) {
                        mapEntry = indexes[i];
                        break;
                    }
                }
                if (mapEntry == null) {
                    for (int i = 0; i < indexedExpressions.Count; i++) {
                        if (indexedExpressions[i].isEqual(use)) {
                            mapEntry = indexes[i];
                            // An equal but distinct expression is recorded under its own reference
                            // pointing to the existing index, so its next lookup succeeds in the
                            // first pass.
                            indexedExpressions.Add(use);
                            indexes.Add(mapEntry);
                            break;
                        }
                    }
                }

                if (mapEntry == null) {
                    mapEntry = new MultiIndex(this);
                    indexedExpressions.Add(use);
                    indexes.Add(mapEntry);
                }
            }
            // The lookup itself runs outside the lock; it receives only the collator from the
            // comparer.
            return mapEntry.findItems(use, values, convertUntypedToOther, comparer.getCollator(), context, specVersion);
        }

        public override bool containsNode(NodeInfo sought) {
            lock (this) {
                if (distinctNodes == null) {
                    // The set holds only the node items; any other items are left out, so they can
                    // never be found.
                    distinctNodes = new HashSet<NodeInfo>();
                    SequenceIterator iter = iterate();
                    Item item;
                    while ((item = iter.next()) != null) {
                        if (item is NodeInfo n)
                        {
                            distinctNodes.Add(n);
                        }
                    }
                }
                return distinctNodes.Contains(sought);
            }
        }
    }
}
