/*
 * Puts a separator sequence between each pair of neighbouring items in the input. call reads the
 * input once and adds the first item alone, then adds each later item after a copy of the
 * separator items, and returns the ZenoChain as a ZenoSequence. makeFunctionCall wraps the call so
 * that its static item type covers both arguments.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class InsertSeparator : SystemFunction {

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        SequenceIterator iter = arguments[0].iterate();
        // The separator is materialized once so it can be replayed between every pair. For input
        // (a, b, c) and separator ";" the result is (a, ";", b, ";", c). Empty input gives empty,
        // and a single item is returned without a separator.
        GroundedValue separator = arguments[1].materialize();
        ZenoChain<Item> chain = new ZenoChain<Item>();
        Item first = iter.next();
        if (first != null) {
            chain = chain.add(first);
            Item next;
            while ((next = iter.next()) != null) {
                chain = chain.addAll(separator.asIterable());
                chain = chain.add(next);
            }
        }
        return new ZenoSequence(chain);
    }

    public override Expression makeFunctionCall(params Expression[] arguments) {
        return new Inner_SystemFunctionCall_9(this, this, arguments);
    }

    private class Inner_SystemFunctionCall_9 : SystemFunctionCall {
        private readonly InsertSeparator outerInstance;
        public Inner_SystemFunctionCall_9(InsertSeparator outerInstance, InsertSeparator arg1, Expression[] arg2) : base(arg1, arg2) {
            this.outerInstance = outerInstance;
        }
        /// <summary>
        /// The result mixes input items and separator items, so its type is the common supertype of
        /// the two arguments' item types.
        /// </summary>
        public override ItemType getItemType() {
            return Type.getCommonSuperType(getArg(0).getItemType(),
                    getArg(1).getItemType());
        }
    }
}
