/*
 * Searches the maps and arrays in the first argument, at every depth, for map entries whose key
 * equals the second argument. An optional third argument is a predicate that the entry's value
 * must also satisfy. Each item is turned into a root JNode, and its descendant axis is walked.
 * Every match becomes a three-entry map holding the key, the value, and the map that contains the
 * entry.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.ma;
using Saxon.Hej.ma.jnode;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class MapSearch : SystemFunction
    {
        
        /// <summary>
        /// All hit maps share this shape. Their values are supplied in the order key, value, map.
        /// </summary>
        private static readonly Shape HIT_SHAPE;
        

        static MapSearch()
        {
            HIT_SHAPE = new Shape(
                            new Twine8("key"),
                            new Twine8("value"),
                            new Twine8("map"));
        }
        
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            IList<Item> result = new List<Item>();
            AtomicValue key = (AtomicValue) arguments[1].head();
            FunctionItem tester = arguments.Length > 2 ? (FunctionItem)arguments[2].head() : null;
            processSequence(arguments[0].materialize(), key, tester, context, result);
            return SequenceExtent.makeSequenceExtent(result);
        }

        private void processSequence(GroundedValue seq, AtomicValue key, FunctionItem tester, XPathContext context, IList<Item> result)
        {
            var nseq = seq.materialize();
            // Both the search key and each entry's key are converted with asMapKey under the
            // configured map specification version. Equality then follows the same key-matching
            // rules as map lookup.
            int me = context.getConfiguration().getMapSpecVersion();
            var ks = key.asMapKey(me);
            var siter = nseq.iterate();
            Item item;
            while ((item = siter.next()) != null)
            {
                JNode p;
                if (item is MapOrArray)
                {
                    p = RootJNode.obtainRootJNode((MapOrArray)item);
                }
                else
                {
                    // An item that is neither a map nor an array is skipped; the search goes on
                    // with the remaining items.
                    continue;
                }
                // The descendant axis reaches every nesting level, so entries in maps held inside
                // arrays, or inside other maps, are also found.
                var fiter = p.iterateDescendantAxis(AnyJNodeType.getInstance());
                Item j;
                while ((j = fiter.next()) != null)
                {
                    var child = (JNode)j;
                    // Only children of maps are tested. Array members are never hits, even when
                    // their position would equal the search key.
                    if (((JNode)child.getParent()).getContent() is MapItem && child.getSelector().asMapKey(me).Equals(ks))
                    {
                        var value = child.getContent();
                        bool match = true;
                        if (tester != null)
                        {
                            Item testResult = tester.call(context, new Sequence[]{value}).head();
                            // An empty result from the predicate counts as no match. Any other
                            // result is judged by its effective boolean value.
                            match = testResult != null && testResult.effectiveBooleanValue();
                        }
                        if (match)
                        {
                            // Hits are added in the order the descendant traversal visits them,
                            // and each input item is searched in turn.
                            result.Add(
                                new ShapedMap(HIT_SHAPE, new GroundedValue[] {
                                    child.getSelector(),
                                    child.getContent(),
                                    ((JNode)child.getParent()).getContent() }));
                        }
                    }
                }
            }
        }
        
    }

}
