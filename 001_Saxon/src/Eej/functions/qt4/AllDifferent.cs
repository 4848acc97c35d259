/*
 * Implements all-different by asking an iterator over the first argument, built with the
 * function's string collator, for a single item: any item makes the result false, none makes it
 * true.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/**
 * Implement fn:all-different()
 */

public class AllDifferent : CollatingFunctionFixed {

    public override Sequence call(XPathContext context, Sequence[] arguments) {
         
        var collator = getStringCollator();
        var di = new DuplicateValues.DuplicatesIterator(arguments[0].iterate(), collator, context);
        if (di.next() != null) {
            // Only the first item matters, so the iterator is closed early rather than run to the
            // end.
            di.close();
            return BooleanValue.FALSE;
        } else {
            return BooleanValue.TRUE;
        }
    }
}
