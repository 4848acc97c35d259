using System.Collections.Generic;
using Saxon.Eej.ee.schema;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;


namespace Saxon.Eej.ee.validate
{
    /**
     * This is a SelectorWatch for the selector of a KeyRef constraint. It is created
     * for every keyRef element; this implements a check that every reference to a key
     * resolves to an actual key value
     */

    public class RefSelectorWatch : SelectorWatch
    {

        internal Location lastLocation; // a static saved location, so we can identify the element in an error message

        public RefSelectorWatch(ConstraintChecker checker, KeyRef constraint)
            : base(checker, constraint)
        {

        }

        /**
        * Notify the key value for a key defined in the same instance document
        * @param keyValue the key value to be registered
        */

        public void notifyActualKey(AtomicSequence[] keyValue, Location locationId)
        {
            // Key values go into the same table as the references, marked as targets. close() then
            // reads the number of matches from each entry.
            checkRow(keyValue, true, locationId);
            // Only the most recent key location is kept, and every error raised in close() is
            // reported at it.
            lastLocation = locationId.saveLocation();
        }

        public override void close()
        {
            // check all pending key references in the table
            int errorCount = 0;
            foreach (KeyValuePair<ValueEntry, int> entry in table)
            {
                ValueEntry key = entry.Key;
                int value = entry.Value;
                // Bit 0 marks an entry to check, and bits 16 to 31 hold the number of matching
                // keys. For example, 0x00020001 gives found = 2 and a "More than one" error.
                if ((value & 1) != 0)
                {
                    int found = (value >> 16) & 0xffff;
                    if (found != 1)
                    {
                        var message = (found == 0 ? "No" : "More than one") + " referenced value found for keyRef " +
                                Err.wrap(identityConstraint.getName()) + ": " + key;
                        var err = new ValidationFailure(message);
                        err.setConstraintReference(1, "cvc-identity-constraint", "4.3");
                        // The error code depends on whether the pipeline runs XSLT or XQuery.
                        err.setErrorCode(getPipelineConfiguration().isXSLT() ? "XTTE1555" : "XQDY0027");
                        reportValidationError(err, lastLocation);
                        // Because of the post-increment the test first succeeds at 101, so at most
                        // 102 errors are reported before returning.
                        if (errorCount++ > 100)
                        {
                            return;
                        }
                    }
                }
            }
        }


    }
}
