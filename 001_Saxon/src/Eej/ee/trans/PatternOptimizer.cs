using System.Collections.Generic;
using Saxon.Hej.pattern;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// Strategy for one kind of pattern: shares preconditions and characteristics between template
    /// rules so each is evaluated at most once per item.
    /// </summary>
    public abstract class PatternOptimizer
{

    public abstract bool appliesTo(Pattern pattern);

    /**
     * Process the pattern, adding new preconditions and characteristics to the maps
     *
     * @param rule            the rule that is being optimized
     * @param pattern         the pattern being optimized
     * @param preconditions   the map of preconditions that the rule is dependent on. The key is a Precondition object,
     *                        the value is a list of rules that are dependent on it. The process method should add
     *                        any preconditions that this logic is dependent on.
     * @param characteristics the map of characteristics that can be evaluated for context items. The key is the Characteristic
     */

    public abstract void process(
        RuleEE rule, Pattern pattern, IDictionary<Precondition, IList<RuleEE>> preconditions, IDictionary<Characteristic, Characteristic> characteristics);

    /**
     * Allocate a slot in the set of characteristics of a context item, or use an existing slot if this characteristic
     * is already evaluated elsewhere
     *
     * @param characteristics the set of currently-allocated characteristics
     * @param newChic         the new characteristic to be considered
     * @return the Characteristic object that has been allocated a slot
     */

    protected internal Characteristic allocateCharacteristic(IDictionary<Characteristic, Characteristic> characteristics, Characteristic newChic) {
        // Equal characteristics share one instance, so each is evaluated only once per context
        // item.
        Characteristic oldChic = MapUtils.Get(characteristics, newChic);
        if (oldChic == null) {
            MapUtils.Put(characteristics, newChic, newChic);
            return newChic;
        } else {
            return oldChic;
        }
    }

    /**
     * Allocate a precondition, or use an existing precondition if this precondition is already known
     *
     * @param rule          The Rule object containing the precondition containing this code
     * @param preconditions set of currently-allocated preconditions
     * @param p             the new precondition to be allocated (for example "P has an attribute named A")
     */

    protected internal void addPrecondition(RuleEE rule, IDictionary<Precondition, IList<RuleEE>> preconditions, Precondition p) {
        // Rules sharing an equal precondition are listed under one key, so a single evaluation can
        // serve all of them.
        if (preconditions.ContainsKey(p)) {
            MapUtils.Get(preconditions, p).Add(rule);
        } else {
            IList<RuleEE> dependents = new List<RuleEE>();
            dependents.Add(rule);
            MapUtils.Put(preconditions, p, dependents);
        }
    }
}

}
