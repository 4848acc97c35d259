/*
 * Holds the memo state for one rule search: Precondition.isSatisfied reads and writes slot results
 * here, and obtainCharacteristic evaluates each characteristic against the context only while its
 * slot is null. Both arrays exist only when the chain carries optimization data.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.trans.rules;

namespace Saxon.Eej.ee.trans
{
    public class PreconditionMatcher: RuleSearchState {

    private readonly XPathContext context;

    private int[] preconditionState;
    private Object[] characteristics;

    public PreconditionMatcher(RuleChain chain, XPathContext context) {
        this.context = context;
        if (chain.hasOptimizationData()) {
            ModeEE.RuleChainOptimizationData mod = (ModeEE.RuleChainOptimizationData)chain.optimizationData;
            // A new int array starts at 0, which is PRECONDITION_UNKNOWN, so every precondition
            // begins untested.
            preconditionState = new int[mod.preconditions.Count];
            characteristics = new Object[mod.characteristics.Count];
        }
    }

 

    public int getPreconditionState(int slot) {
        return preconditionState[slot];
    }

    public void setPreconditionState(int slot, bool value) {
        preconditionState[slot] = (value ? Precondition.PRECONDITION_TRUE : Precondition.PRECONDITION_FALSE);
    }

    public override bool checkPreconditions(Rule rule) {
        return ((RuleEE)rule).checkPreconditions(this);
    }

    public Object obtainCharacteristic(Characteristic chic) {
        Object c = characteristics[chic.getSlotNumber()];
        if (c == null) {
            c = chic.evaluate(context);
            characteristics[chic.getSlotNumber()] = c;
        }
        return c;
    }

}
}
