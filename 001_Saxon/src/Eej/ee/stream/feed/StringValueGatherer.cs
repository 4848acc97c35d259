using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Eej.ee.validate;

namespace Saxon.Eej.ee.stream.feed {
    /**
      * A Receiver gathering the contents of a node in a pipeline into a string value. This Receiver
      * provides events to a StringValueFeed, and can only be used once.
      */

    public class StringValueGatherer : AbstractReceiver {

        /// <summary>
        /// The buffer is owned by the PendingItem that created this gatherer; this class only
        /// appends to it.
        /// </summary>
        private readonly UnicodeBuilder buffer;

        public StringValueGatherer(UnicodeBuilder buffer) {
            this.buffer = buffer;
        }

        /// <summary>
        /// Only character events add to the value; markup, comment and processing-instruction
        /// events fall through to the base class, so their content is left out of the string value.
        /// </summary>
        public override void characters(UnicodeString chars, Location locationId, int properties) {
            buffer.accept(chars);
        }
    }
}
