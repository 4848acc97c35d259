using System.Collections.Generic;

using Saxon.Eej.ee.schema;
using Saxon.Hej.om;
using Saxon.Hej.s9api;


namespace Saxon.Eej.ee.validate
{
    /**
     * This is a SelectorWatch for the selector of a key constraint. It is created only if
     * there are keyRefs that bind to this key constraint
     */

    public class KeySelectorWatch : SelectorWatch
    {
        private readonly IList<RefSelectorWatch> keyrefs = new List<RefSelectorWatch>(4);

        public KeySelectorWatch(ConstraintChecker checker, IdentityConstraint uniqueConstraint)
            : base(checker, uniqueConstraint)
        {
        }

        /**
         * Register a KeyRef that refers to this Key
         *
         * @param watch an object that accepts notifications of appearance of
         *              the referencing keyref
         */

        public void addKeyRef(RefSelectorWatch watch)
        {
            keyrefs.Add(watch);
        }

        protected internal override void checkRow(AtomicSequence[] currentRow, bool isTarget, Location locationId)
        {
            // The row is first checked against this key's own table, and only then offered to
            // every keyref bound to this key.
            base.checkRow(currentRow, isTarget, locationId);
            foreach (RefSelectorWatch keyref in keyrefs)
            {
                // Each keyref records this key value so that its close() can count how many key
                // values each reference matched.
                keyref.notifyActualKey(currentRow, locationId);
            }
        }
    }

}
