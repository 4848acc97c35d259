/*
 * Feeds a next-iteration step in which the parameter at index streamedArgument receives the
 * streamed items. Those items are collected in a list, and the other parameters are evaluated from
 * their select expressions. On close all values are written into their local-variable slots, and
 * then the next outputter is closed. open must come before close, because close reads the
 * newValues filled in by open.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.lang;


namespace Saxon.Eej.ee.stream.feed;

public class NextIterationFeed : ItemFeed {

    private readonly int streamedArgument;
    private readonly IList<Item> inputValue = new List<Item>(4);
    internal Sequence[] newValues;


    public NextIterationFeed(Expression inst, ItemFeed result, XPathContext context, int arg) : base(inst, result, context) {
        NextIteration ni = (NextIteration) getExpression();
        WithParam[] params2 = ni.getParameters();
        // One entry per parameter; the entry at streamedArgument is never filled, because that
        // value comes from inputValue.
        newValues = SequenceTool.makeSequenceArray(params2.Length);
        streamedArgument = arg;
    }

    /**
     * Open the ItemFeed for input.
     *
     * @param terminator provides a mechanism the caller to decide when to stop sending events.
     * @throws net.sf.saxon.trans.XPathException if an error occurs
     */
    public override void open(Terminator terminator) {
        getResultFeed().open(terminator);
        WithParam[] params2 = ((NextIteration) getExpression()).getParameters();
        XPathContext context = getContext();
        // With a single parameter this loop is skipped, and close assigns only the streamed value.
        if (params2.Length > 1) {
            for (int i = 0; i < params2.Length; i++) {
                if (i != streamedArgument) {
                    WithParam current = params2[i];
                    // Evaluated here, before close writes any slot, so each select expression sees
                    // the current iteration's variables rather than values already replaced.
                    newValues[i] = current.getSelectValue(context);
                }
            }
        }
    }

    public override void append(Item item) {
        inputValue.Add(item);
    }

    /**
     * End of input
     */
    public override void close() {
        WithParam[] params2 = ((NextIteration) getExpression()).getParameters();
        WithParam current = params2[streamedArgument];
        XPathContext context = getContext();
        // Every item appended since open becomes one sequence bound to the streamed parameter's
        // slot.
        context.setLocalVariable(current.getSlotNumber(), SequenceExtent.makeSequenceExtent(inputValue));
        for (int i = 0; i < params2.Length; i++) {
            if (i != streamedArgument) {
                current = params2[i];
                context.setLocalVariable(current.getSlotNumber(), newValues[i]);
            }
        }
        getNextOutputter().close();
    }
}
