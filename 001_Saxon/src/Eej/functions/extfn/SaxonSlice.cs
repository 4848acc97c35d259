/*
 * Selects items from a sequence by position, allowing negative positions that count from the end.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej.functions;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class SaxonSlice : SystemFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments)  {

            // Fast path: a step-1 integer range with a positive start and both ends within int
            // range is served lazily from positions start to end, without materializing the
            // sequence.
            if (arguments[1] is IntegerRange) {
                IntegerRange range = (IntegerRange)arguments[1];
                if (range.getStep() == 1 &&
                        System.Math.Abs(range.getStart()) < Integer.MAX_VALUE &&
                        System.Math.Abs(range.getEnd()) < Integer.MAX_VALUE) {
                    int start = (int) range.getStart();
                    if (start > 0) {
                        return new LazySequence(
                                SubsequenceIterator.make(
                                        arguments[0].iterate(), start, (int) range.getEnd()));
                    }
                }
            }

            // Otherwise the sequence is materialized and each subscript is applied in the order
            // given, so repeated subscripts give repeated items.
            IList<Item> result = new List<Item>();
            GroundedValue av = arguments[0].materialize();
            int length = av.getLength();
            SequenceIterator iter = arguments[1].iterate();
            Item subscript;
            while ((subscript = iter.next()) != null) {
                IntegerValue s = (IntegerValue)subscript;
                int sig = s.signum();
                // Zero and positions beyond the length are skipped; positive n picks item n, and
                // negative -n picks item length-n+1, e.g. for (a,b,c) the subscripts (2,-1,0,5)
                // give (b,c).
                if (sig != 0) {
                    int index = s.abs().asSubscript();
                    if (index >= 0 && index <= length) {
                        if (sig < 0) {
                            result.Add(av.itemAt(length - index));
                        } else {
                            result.Add(av.itemAt(index - 1));
                        }
                    }
                }
            }
            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
